// Stand-in for Xamarin.Essentials (storage): a JSON file of string keys and values in the app data folder,
// read and written on each call, behind Preferences and SecureStorage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal sealed class KeyValueFile
    {
        private readonly string _fileName;
        private readonly bool _private;
        private readonly object _lock = new object();

        internal KeyValueFile(string fileName, bool privateFile)
        {
            _fileName = fileName;
            _private = privateFile;
        }

        private string FilePath => Path.Combine(DeviceFiles.AppData, ".essentials", _fileName);

        internal string Get(string key)
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        internal void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Save(values);
            }
        }

        internal bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Load();
                var removed = values.Remove(key);
                if (removed)
                {
                    Save(values);
                }
                return removed;
            }
        }

        private Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            if (_private && !OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            File.Move(temp, path, true);
        }
    }
}
