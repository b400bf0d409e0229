using System;
using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Routes a link the app was opened with (welding protocol, ABD sketch).
    /// </summary>
    public interface IIncomingUriParser
    {
        Task<bool> HandleUri(Uri uri);
    }
}
