/*
 * Declares a validity check shared by payload descriptors, plus a reader for inputs and a writer
 * and reset for outputs.
 */
using System.IO;

namespace TorviTra.Interfaces
{
	public interface IInterAppPayloadInfo
	{
		bool IsValid();
	}

	public interface IInterAppPayloadInfoInput : IInterAppPayloadInfo
	{
		StreamReader DataReader();
	}

	public interface IInterAppPayloadInfoOutput : IInterAppPayloadInfo
	{
		StreamWriter DataWriter();
		void ResetStream();
	}
}
