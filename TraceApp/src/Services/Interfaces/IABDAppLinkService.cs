using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Links to the as-built drawing (ABD) app: opens it with a drawing and gives its folder.
    /// </summary>
    public interface IABDAppLinkService
    {
        Task<bool> NavigateAsync(Data dataDto);

        Task<string> GetFolderForABDDrawing();
    }
}
