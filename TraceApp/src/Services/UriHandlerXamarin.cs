using System;
using System.Threading.Tasks;
using TorviTra.Interfaces;
using Xamarin.Essentials;

namespace TraceApp.Services
{
    /// <summary>
    /// Opens a link to another app through the platform launcher, after the scheme fixes of the
    /// platform are applied. False when the link can't be opened.
    /// </summary>
    public class UriHandlerXamarin : IUriHandler
    {
        private readonly IUriFix _uriFix;

        public UriHandlerXamarin(IUriFix uriFix)
        {
            _uriFix = uriFix ?? throw new ArgumentNullException(nameof(uriFix));
        }

        public async Task<bool> OpenUri(string uri, string source_app = "")
        {
            try
            {
                return await Launcher.OpenAsync(_uriFix.FixScheme(uri)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
