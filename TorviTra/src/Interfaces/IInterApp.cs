/*
 * Declares asynchronous operations to check an app's installation and open the app store.
 */
using System.Threading.Tasks;

namespace TorviTra.Interfaces
{
	public interface IInterApp
	{
		Task<bool> IsAppInstall(string applicationDomain);

		Task<bool> OpenAppStore(string applicationDomain);
	}
}
