/*
 * Holds an access token and a refresh token, each as a key and value string pair that starts empty
 * rather than null.
 */
namespace TraceApp.Model
{
    public class Credential
    {
        public string TokenKey { get; set; } = string.Empty;
        public string TokenValue { get; set; } = string.Empty;

        public string RefreshTokenKey { get; set; } = string.Empty;
        public string RefreshTokenValue { get; set; } = string.Empty;
    }
}
