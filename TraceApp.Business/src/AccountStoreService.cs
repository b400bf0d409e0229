/*
 * Keeps the access token and refresh token in Xamarin.Essentials SecureStorage.
 * SaveCredentialAsync writes under the keys carried by the credential, while GetCredential and
 * CheckCredentialAvailableAsync read the fixed keys "Authorized" and "refresh_token". So a saved
 * token is read back only when the credential's keys equal those constants. Save and read errors
 * are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.DAL;
using Xamarin.Essentials;

namespace TraceApp.Business
{
    public class AccountStoreService : IAccountStoreService
    {
        /// <summary>
        /// The constant is never empty, so SaveCredentialAsync always stores the token as "Bearer
        /// &lt;token&gt;", and GetCredential returns it with that prefix.
        /// </summary>
        private const string TokenType = "Bearer";
        private const string LoginDataKey = "Authorized";
        private const string RefreshTokenDataKey = "refresh_token";

        protected readonly ILoggerService _loggerService;

        public AccountStoreService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public async Task SaveCredentialAsync(Credential credential)
        {
            try
            {
                // An empty token value skips the write, so the previously stored token stays.
                if (!string.IsNullOrEmpty(credential.TokenValue))
                {
                    // An existing entry is removed before the new value is set.
                    if(await SecureStorage.GetAsync(credential.TokenKey) != null)
                    {
                        SecureStorage.Remove(credential.TokenKey);
                    }

                    if (string.IsNullOrEmpty(TokenType))
                        await SecureStorage.SetAsync(credential.TokenKey, credential.TokenValue ?? "");
                    else
                        await SecureStorage.SetAsync(credential.TokenKey, TokenType + " " + credential.TokenValue);
                }

                if (!string.IsNullOrEmpty(credential.RefreshTokenValue))
                {
                    if (await SecureStorage.GetAsync(credential.RefreshTokenKey) != null)
                    {
                        SecureStorage.Remove(credential.RefreshTokenKey);
                    }
                    // The refresh token is stored without a prefix.
                    await SecureStorage.SetAsync(credential.RefreshTokenKey, credential.RefreshTokenValue);
                }
                _loggerService.TraceInfo("Credential saved");
            }
            catch (Exception e)
            {
                _loggerService.TraceException(e);
            }
        }

        /// <summary>
        /// Always returns a Credential. Fields stay unset when nothing is stored or a read throws.
        /// A stored refresh token is still read when the access token is missing.
        /// </summary>
        public async Task<Credential> GetCredential()
        {
            var returnCredential = new Credential();
            try
            {
                var credentialData = await SecureStorage.GetAsync(LoginDataKey);
                if (string.IsNullOrEmpty(credentialData))
                {
                    _loggerService.TraceInfo("No credentialData received");
                }
                else
                {
                    returnCredential.TokenKey = LoginDataKey;
                    returnCredential.TokenValue = credentialData;
                }

                var refreshTokenValue = await SecureStorage.GetAsync(RefreshTokenDataKey);
                if (string.IsNullOrEmpty(refreshTokenValue))
                {
                    _loggerService.TraceInfo("No refresh token received");
                    return returnCredential;
                }
                else
                {
                    returnCredential.RefreshTokenKey = RefreshTokenDataKey;
                    returnCredential.RefreshTokenValue = refreshTokenValue;
                }
            }
            catch (Exception e)
            {
                _loggerService.TraceException(e);
            }
            return returnCredential;
        }

        public async Task<bool> CheckCredentialAvailableAsync()
        {
            var credential = await SecureStorage.GetAsync(LoginDataKey);
            return !string.IsNullOrEmpty(credential);
        }

        /// <summary>
        /// Removes both fixed keys. Nothing is awaited, so the method completes synchronously.
        /// </summary>
        public async Task DeleteCredentialAsync()
        {
            SecureStorage.Remove(LoginDataKey);
            SecureStorage.Remove(RefreshTokenDataKey);
        }
    }
}
