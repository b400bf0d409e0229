/*
 * Reads, writes and deletes files by name under the Personal special folder, resolving every name
 * through GetLocalFilePath.
 */
using System;
using System.IO;
using TraceApp.DAL;

namespace TraceApp.Droid.Services
{
	public class FileHelper : IFileHelper
    {
		public FileHelper()
		{
		}

		#region IFileHelper implementation
		public void DeleteFile(string fileName)
		{
			File.Delete(GetLocalFilePath(fileName));
		}

		public string GetLocalFilePath(string fileName)
		{
			var path = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			return Path.Combine(path, fileName);
		}

		/// <summary>
		/// Returns the file's creation time in UTC, not its last write time, and takes a full path
		/// rather than a name.
		/// </summary>
		public DateTime GetLastModifiedDateFile(string filePath)
		{
			return File.GetCreationTimeUtc(filePath);
		}

		public void SaveText(string filename, string text)
		{
			File.WriteAllText(GetLocalFilePath(filename), text);
		}

		/// <summary>
		/// Any read failure, including a missing file, yields an empty string.
		/// </summary>
		public string ReadText(string filename)
		{
			try
			{
				return File.ReadAllText(GetLocalFilePath(filename));
			}
			catch (System.Exception)
			{
				return string.Empty;
			}
		}
		#endregion
    }
}
