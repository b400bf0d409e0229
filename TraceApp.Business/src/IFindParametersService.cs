/*
 * Declares an async GetFindParameters with no result, and a synchronous call returning
 * FindParameters.
 */
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Business
{
    public interface IFindParametersService
    {
        Task GetFindParameters();

        FindParameters GetSQLFindParameters();
    }
}
