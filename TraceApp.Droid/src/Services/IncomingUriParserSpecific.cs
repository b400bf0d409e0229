using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Services.Interfaces;

namespace TraceApp.Droid.Services
{
    /// <summary>
    /// Android's part of link handling: the file a welding app sends with its link (titleID and the
    /// text extra) is kept in the share folder, where the protocol is read from; a sketch link always
    /// opens the ABD page.
    /// </summary>
    public class IncomingUriParserSpecific : IIncomingUriParserSpecific
    {
        private readonly IAppLinkAndroidService _appLink;

        public IncomingUriParserSpecific(IAppLinkService appLink)
        {
            _appLink = (IAppLinkAndroidService)appLink;
        }

        public Task HandleWeldingAirFileData(Dictionary<string, string> arguments)
        {
            return _appLink.RestoreFileFromNavigation(arguments);
        }

        public bool ABDSketchHandling(Dictionary<string, string> arguments)
        {
            return true;
        }
    }
}
