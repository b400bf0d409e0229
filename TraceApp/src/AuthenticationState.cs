using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using Xamarin.Essentials;
using IdentityModel.Client;

namespace TraceApp
{   
    /// <summary>
    /// AuthenticationState
    /// </summary>
    public class AuthenticationState
    {
        /// <summary>
        /// Authenticator
        /// </summary>
        public static AuthorizeResponse Authenticator;
    }
}
