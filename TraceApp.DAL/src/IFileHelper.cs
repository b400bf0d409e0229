/*
 * File operations the data layer needs; SQLiteService resolves its database file path through
 * GetLocalFilePath.
 */
using System;
using LanriVex;
using TraceApp.Model;

namespace TraceApp.DAL
{
	public interface IFileHelper
	{
		string GetLocalFilePath(string fileName);
		void DeleteFile(string fileName);
		void SaveText(string filename, string text);
		string ReadText(string filename);
		DateTime GetLastModifiedDateFile(string fileName);
	}
}
