using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IdentityModel;
using IdentityModel.Client;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Services.Interfaces;

namespace TraceApp
{
    /// <summary>
    /// Sign-in with an authorization code: the authorize page of Constant.OAuth opens in the
    /// system browser, the redirect it ends on is read with IdentityModel, and its code is
    /// exchanged at the token URL for the access and refresh tokens.
    /// </summary>
    public class Authenticator
    {
        /// <summary>
        /// The credential of the signed-in user; null when the user did not sign in (no answer, an
        /// error, or an answer not belonging to this request). forceLogin asks the sign-in page for
        /// the login form even when a session is open.
        /// </summary>
        public async Task<Credential> ProcessLogin(bool forceLogin)
        {
            var state = CryptoRandom.CreateUniqueId(16);
            var codeVerifier = CryptoRandom.CreateUniqueId(32);
            string codeChallenge;
            using (var sha256 = SHA256.Create())
            {
                codeChallenge = Base64Url.Encode(sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }

            var authorizeUrl = new RequestUrl(Constant.OAuth.host + Constant.OAuth.AuthorizeUrl).CreateAuthorizeUrl(
                clientId: Constant.OAuth.ClientId,
                responseType: OidcConstants.ResponseTypes.Code,
                scope: Constant.OAuth.Scope,
                redirectUri: Constant.OAuth.RedirectUrl,
                state: state,
                prompt: forceLogin ? OidcConstants.PromptModes.Login : null,
                codeChallenge: codeChallenge,
                codeChallengeMethod: OidcConstants.CodeChallengeMethods.Sha256);

            var browser = App.CurrentApp.Container.Resolve<INativeBrowser>();
            var answer = await browser.LaunchBrowserAsync(authorizeUrl).ConfigureAwait(false);
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }

            var authorizeResponse = new AuthorizeResponse(answer);
            AuthenticationState.Authenticator = authorizeResponse;
            if (authorizeResponse.IsError || authorizeResponse.State != state || string.IsNullOrEmpty(authorizeResponse.Code))
            {
                return null;
            }

            using (var client = new HttpClient())
            {
                var token = await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                {
                    Address = Constant.OAuth.host + Constant.OAuth.AccessTokenUrl,
                    ClientId = Constant.OAuth.ClientId,
                    ClientSecret = Constant.OAuth.ClientSecret,
                    Code = authorizeResponse.Code,
                    RedirectUri = Constant.OAuth.RedirectUrl,
                    CodeVerifier = codeVerifier
                }).ConfigureAwait(false);

                if (token.IsError || string.IsNullOrEmpty(token.AccessToken))
                {
                    return null;
                }

                return new Credential
                {
                    TokenKey = Constant.OAuth.TokenKey,
                    TokenValue = token.AccessToken,
                    RefreshTokenKey = Constant.OAuth.RefreshTokenKey,
                    RefreshTokenValue = token.RefreshToken
                };
            }
        }

        /// <summary>
        /// Asks the sign-in server to end the session of the stored token. It never throws: the
        /// callers clear the local credential whatever the server answers.
        /// </summary>
        public async Task ProcessLogout()
        {
            try
            {
                var credential = await App.CurrentApp.Container.Resolve<IAccountStoreService>().GetCredential().ConfigureAwait(false);
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Post, Constant.OAuth.host + Constant.OAuth.InvalidateTokenURL))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", credential?.TokenValue);
                    await client.SendAsync(request).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                AuthenticationState.Authenticator = null;
            }
        }
    }
}
