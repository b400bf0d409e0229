// Stand-in for the device itself: its inputs are files under <app data>/device/ (app data = the Personal
// folder, $HOME here), its "screens" are logs there, one line per event.
using System;
using System.IO;
using System.Linq;

namespace Android
{
    internal static class DeviceFiles
    {
        private static readonly object s_lock = new object();

        public static string PathOf(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "device", name);
        }

        public static bool Exists(string name)
        {
            return File.Exists(PathOf(name));
        }

        // Non-empty, trimmed lines; null when the file is absent.
        public static string[] ReadLines(string name)
        {
            var path = PathOf(name);
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        public static void Append(string name, string line)
        {
            var path = PathOf(name);
            lock (s_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line.Replace("\r", "\\r").Replace("\n", "\\n") + "\n");
            }
        }

        // device/build.txt: "Key=Value" lines (Model, Serial, PackageName, VersionName).
        public static string Setting(string key, string fallback)
        {
            var prefix = key + "=";
            var line = ReadLines("build.txt")?.FirstOrDefault(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return line == null ? fallback : line.Substring(prefix.Length).Trim();
        }
    }
}
