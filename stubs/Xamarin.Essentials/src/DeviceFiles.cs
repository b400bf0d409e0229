// Stand-in for Xamarin.Essentials (device layer): where the device stand-ins read their inputs
// (<app data>/device/*) and write what they show (<app data>/device/<what>.log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    internal static class DeviceFiles
    {
        private static readonly object _logLock = new object();

        /// <summary>The app data folder, as the app's own code names it; on Linux that is $HOME/Documents, made if missing.</summary>
        internal static string AppData => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

        internal static string PathOf(string name) => Path.Combine(AppData, "device", name);

        /// <summary>Trimmed non-empty lines of a device file, or null when the file is absent.</summary>
        internal static string[] ReadLines(string name)
        {
            var path = PathOf(name);
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>True when device/permissions.txt lists one of the names (the user refuses it).</summary>
        internal static bool IsRefused(IEnumerable<string> names)
        {
            var refused = ReadLines("permissions.txt");
            return refused != null && refused.Any(r => names.Any(n => string.Equals(r, n, StringComparison.OrdinalIgnoreCase)));
        }

        internal static void AppendLog(string name, string line)
        {
            lock (_logLock)
            {
                Directory.CreateDirectory(Path.Combine(AppData, "device"));
                File.AppendAllText(PathOf(name), line + Environment.NewLine);
            }
        }
    }
}
