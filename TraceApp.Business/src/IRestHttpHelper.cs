/*
 * Declares one generic call that returns a caller-chosen type T for a given RestServiceType.
 */
using TraceApp.Model;
using System.Threading.Tasks;

namespace TraceApp.Business
{
    public interface IRestHttpHelper
    {
        Task<T> GetWithCredential<T>(RestServiceType restServiceType);
    }
}
