/*
 * Declares async save, read, availability check and delete of a single Credential.
 */
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Business
{
    public interface IAccountStoreService
    {
        Task SaveCredentialAsync(Credential credential);

        Task<Credential> GetCredential();

        Task<bool> CheckCredentialAvailableAsync();

        Task DeleteCredentialAsync();
    }
}
