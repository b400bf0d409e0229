/*
 * Reports whether a network connection is currently available to callers.
 */
using TraceApp.Model;

namespace TraceApp.DAL
{
	public interface INetworkService
	{
		bool IsConnected();
	}
}
