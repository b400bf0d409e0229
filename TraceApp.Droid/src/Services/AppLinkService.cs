/*
 * Passes a text file to another installed app and receives it back, choosing the target package
 * and a working folder from the device model. NavigateAsync launches the target app with extras,
 * replacing a "File" parameter with the file's title and its URL-encoded contents.
 * RestoreFileFromNavigation does the reverse with incoming arguments, writing the received text to
 * titleID plus ".txt". All files live in <folder>/TraceApp_Share under the FileHelper base path,
 * which is created on demand and emptied before each write, so it holds at most one shared file.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;

namespace TraceApp.Droid.Services
{
    public class AppLinkService : IAppLinkService, IAppLinkAndroidService
    {
        private const string MSCAN_PACKAGE_NAME = "eu.aton.mobiscan";
        private const string WELDINAIR_PACKAGE_NAME = "eu.aton.mobiscan.weldinair";

        /// <summary>
        /// Both are fixed once in the constructor; _folderName is also the first segment of the
        /// share folder path.
        /// </summary>
        private readonly string _packageName;
        private readonly string _folderName;

        IFileHelper FileHelper;

        /// <summary>
        /// Models whose name contains any of the three listed strings use MSCAN_PACKAGE_NAME with
        /// folder "MScAn"; every other model uses WELDINAIR_PACKAGE_NAME with "WeldinAir".
        /// </summary>
        public AppLinkService(IFileHelper f)
        {
            // This is a hack change given that the device does not have an updated OS
            if (Android.OS.Build.Model.Contains("TC55") || Android.OS.Build.Model.Contains("TC25") || Android.OS.Build.Model.Contains("TC20"))
            {
                _packageName = MSCAN_PACKAGE_NAME;
                _folderName = "MScAn";
            }
            else
            {
                _packageName = WELDINAIR_PACKAGE_NAME;
                _folderName = "WeldinAir";
            }

            FileHelper = f;
        }

        /// <summary>
        /// Drops directory and extension, e.g. "dir/report.txt" becomes "report";
        /// FormatFileNameIntentReceived adds ".txt" back on the receiving side.
        /// </summary>
        private static string FormatFileNameIntentSent(string filename)
        {
            return Path.GetFileNameWithoutExtension(filename);
        }

        public string FormatFileNameIntentReceived(string filename)
        {
            return filename + ".txt";
        }

        /// <summary>
        /// Returns false and does nothing when the target package is not installed; otherwise it
        /// starts the launch intent and returns true.
        /// </summary>
        public async Task<bool> NavigateAsync(params KeyValuePair<string, string>[] param)
        {
            var canNavigate = false;
            if (CanNavigate(Android.App.Application.Context.PackageManager, _packageName))
            {
                var mscan = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(_packageName);
                // NewTask is required because the activity is started from an application context
                // rather than an activity.
                mscan.SetFlags(ActivityFlags.NewTask | ActivityFlags.MultipleTask);

                var parameter = new Android.OS.Bundle();
                foreach (var p in param)
                {
                    // A "File" value is a file name in the share folder: it is sent as titleID
                    // without extension, with its URL-encoded text under ExtraText; a missing or
                    // unreadable file sends empty text.
                    if (p.Key == "File")
                    {
                        parameter.PutString("titleID", FormatFileNameIntentSent(p.Value));
                        var text = await ReadFileAsync(p.Value);
                        parameter.PutString(Intent.ExtraText, WebUtility.UrlEncode(text));
                    }
                    else
                    {
                        // Any other key is copied as a string extra unchanged.
                        parameter.PutString(p.Key, p.Value);
                    }
                }

                mscan.PutExtras(parameter);
                mscan.SetType("text/plain");
                MainActivity.Current.ApplicationContext.StartActivity(mscan);
                canNavigate = true;
            }

            return canNavigate;
        }

   
        /// <summary>
        /// Both a non-blank titleID and an ExtraText entry are required, otherwise nothing is
        /// written and an empty string is returned; e.g. titleID "scan1" stores the text in
        /// scan1.txt and returns "scan1.txt".
        /// </summary>
        public async Task<string> RestoreFileFromNavigation(Dictionary<string, string> arguments)
        {

            if (arguments.ContainsKey("titleID") && !string.IsNullOrWhiteSpace(arguments["titleID"]) && arguments.ContainsKey(Intent.ExtraText))
            {
                var filename = FormatFileNameIntentReceived(arguments["titleID"]);
                await ShareFileAsync(filename, arguments[Intent.ExtraText]);
                return filename;
            }

            return string.Empty;

        }

        /// <summary>
        /// Returns empty for an empty name or when opening or reading fails; CreateFilePath runs
        /// outside the try, so a name resolving outside the share folder throws instead.
        /// </summary>
        public async Task<string> ReadFileAsync(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var filePath = CreateFilePath(fileName, _folderName);

            try
            {
                using var stream = File.Open(filePath, FileMode.Open);
                using var streamWriter = new StreamReader(stream, Encoding.UTF8);
                return await streamWriter.ReadToEndAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds &lt;folderName&gt;/TraceApp_Share relative to the FileHelper base path and
        /// creates it if absent.
        /// </summary>
        private string MakeFolderPath(string folderName)
        {
            string shareFolder = Path.Combine(folderName, "TraceApp_Share");

            var pathFolder = FileHelper.GetLocalFilePath(shareFolder);
            Directory.CreateDirectory(pathFolder);
            return pathFolder;
        }

        private void DeleteFolderPathContent(string directory)
        {
            string[] files = Directory.GetFiles(directory, "*");
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The folder is emptied before the file is opened; OpenOrCreate does not truncate, so
        /// writing into a fresh file keeps bytes from an older, longer file out of the result.
        /// </summary>
        public async Task ShareFileAsync(string fileName, string content)
        {
            var filePath = CreateFilePath(fileName, _folderName);

            var pathFolder = MakeFolderPath(_folderName);
            DeleteFolderPathContent(pathFolder);

            using var stream = File.Open(filePath, FileMode.OpenOrCreate);
            using var streamWriter = new StreamWriter(stream, Encoding.UTF8);
            await streamWriter.WriteAsync(content).ConfigureAwait(false);
            streamWriter.Close();
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and the file must start with the folder plus
        /// a trailing separator, so "../x" or an absolute name throws, and a sibling such as
        /// TraceApp_Share2 cannot match by prefix.
        /// </summary>
        private string CreateFilePath(string fileName, string folder)
        {
            var folderPath = Path.GetFullPath(this.MakeFolderPath(folder));
            var filePath = Path.GetFullPath(Path.Combine(folderPath, fileName));
            var basePath = folderPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? folderPath
                : folderPath + Path.DirectorySeparatorChar;

            if (!filePath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("File name must refer to a file inside the share folder.");
            }

            return filePath;
        }

        /// <summary>
        /// GetPackageInfo serves as an install check: NameNotFoundException means the package is
        /// absent.
        /// </summary>
        private bool CanNavigate(Android.Content.PM.PackageManager pm, string targetPackage)
        {
            try
            {
                pm.GetPackageInfo(targetPackage, Android.Content.PM.PackageInfoFlags.MetaData);
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
            return true;
        }
    }
}
