/*
 * Wraps a filename as an inter-app payload: it is valid when not null or whitespace, the input
 * variant reads it, the output variant writes or deletes it, and extension methods copy the
 * filename into either variant.
 */
using System;
using System.IO;
using TorviTra.Interfaces;

namespace TorviTra
{
	public class InterAppPayloadInfoFile: IInterAppPayloadInfo
	{
		public string Filename { get; set; }

		public bool IsValid()
		{
			return !String.IsNullOrWhiteSpace(Filename);
		}
	}
	public class InterAppPayloadInfoFileInput :
		InterAppPayloadInfoFile,
		IInterAppPayloadInfoInput
	{
		public StreamReader DataReader()
		{
			if (!IsValid()) {
				return null;
			}

			return new StreamReader(Filename);
		}
	}


	public class InterAppPayloadInfoFileOutput :
		InterAppPayloadInfoFile,
		IInterAppPayloadInfoOutput
	{
		public StreamWriter DataWriter()
		{
			if (!IsValid()) {
				return null;
			}

			if (!File.Exists(Filename)) {
				// Disposing releases the File.Create handle so the StreamWriter below can open the
				// file.
				File.Create(Filename).Dispose();
			}

			return new StreamWriter(Filename);
		}

		public void ResetStream() {
			if (!IsValid()) {
				return;
			}
			if (File.Exists(Filename)) {
				File.Delete(Filename);
			}
		}
	}

	public static class InterAppPayloadInfoFileExtension 
	{
		/// <summary>
		/// A null source gives a null Filename, which fails IsValid, so the copy's reader or writer
		/// is null.
		/// </summary>
		public static InterAppPayloadInfoFileInput MakeInput(this InterAppPayloadInfoFile info) {
			return new InterAppPayloadInfoFileInput() {
				Filename = info?.Filename
			};
		}

		public static InterAppPayloadInfoFileOutput MakeOutput(this InterAppPayloadInfoFile info)
		{
			return new InterAppPayloadInfoFileOutput()
			{
				Filename = info?.Filename
			};
		}

	}
}
