/*
 * Declares an asynchronous URI opener that takes an optional source application name.
 */
using System.Threading.Tasks;

namespace TorviTra.Interfaces
{
	public interface IUriHandler
	{
		Task<bool> OpenUri(string uri, string source_app = "");
	}
}
