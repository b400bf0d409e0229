using System.Collections.Generic;
using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The platform's part of link handling: it keeps the file a welding app sent with its link
    /// and says whether an ABD sketch link should open the ABD page.
    /// </summary>
    public interface IIncomingUriParserSpecific
    {
        Task HandleWeldingAirFileData(Dictionary<string, string> arguments);

        bool ABDSketchHandling(Dictionary<string, string> arguments);
    }
}
