/*
 * Keeps string keys mapped to JSON text in memory and mirrors the whole map into one text file
 * through the file helper. Every read or change first loads the file once and then works on the
 * dictionary. Removing and clearing write the file synchronously, while SavePropertyAsync hands
 * the write to a background task. A shared lock and the latest serialized content mean a pending
 * write saves the newest snapshot set at the moment it runs, not an older one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TraceApp.DAL;

namespace TraceApp.Services
{
    /// <summary>
    /// A string-to-JSON dictionary saved to a file, loaded lazily on first access.
    /// </summary>
    public class UnpersistDataService : IUnpersistDataService
    {
        private readonly IFileHelper _fileHelperService = null;
        private IDictionary<string, string> _properties = null;
        /// <summary>
        /// Becomes false after the first read of the file, even when that read finds nothing.
        /// </summary>
        private bool _needLoad = true;

        private const string FILENAME = "UnpersistData.txt";

        private readonly object _saveLock = new object();
        /// <summary>
        /// The newest serialized map; background writes save this rather than the snapshot taken
        /// when they were started.
        /// </summary>
        private string _latestContent = null;

        public UnpersistDataService(IFileHelper fileHelperService)
        {
            _fileHelperService = fileHelperService ?? throw new ArgumentNullException(nameof(fileHelperService));
            _properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Clearing does not trigger a load, so a later access can still read the old file if it
        /// has not yet been loaded.
        /// </summary>
        public void ClearProperties()
        {
            _properties.Clear();
            SaveProperties();
        }
        public bool ContainProperty(string key)
        {
            LoadPropertiesIfNeed();

            return _properties.ContainsKey(key);
        }

        public T GetProperty<T>(string key)
        {
            return GetProperty<T>(key, default(T));
        }

        public T GetProperty<T>(string key, T defaultValue)
        {
            LoadPropertiesIfNeed();

            // Each value is kept as its own JSON text, so SavePropertyAsync("n", 5) stores "5" and
            // GetProperty<int>("n") parses it back to 5 on every call.
            return (_properties.ContainsKey(key)) ? JsonConvert.DeserializeObject<T>(_properties[key]) : defaultValue;
        }

        public void RemoveProperty(string key)
        {
            LoadPropertiesIfNeed();

            // An absent key writes nothing.
            if (_properties.ContainsKey(key))
            {
                _properties.Remove(key);
                SaveProperties();
            }
        }

        public Task SavePropertyAsync<T>(string key, T data)
        {
            LoadPropertiesIfNeed();

            if (_properties.ContainsKey(key))
            {
                _properties[key] = JsonConvert.SerializeObject(data);
            }
            else
            {
                _properties.Add(key, JsonConvert.SerializeObject(data));
            }

            // The dictionary is serialized here and the newest content is written on a background task.
            var serializeObject = JsonConvert.SerializeObject(_properties);
            lock (_saveLock)
            {
                _latestContent = serializeObject;
            }
            // If two saves run back to back, both tasks may write the second content, since each
            // reads _latestContent only once it holds the lock.
            return Task.Run(() =>
            {
                lock (_saveLock)
                {
                    _fileHelperService.SaveText(FILENAME, _latestContent);
                }
            });
        }

        private void LoadPropertiesIfNeed()
        {
            if (_needLoad)
            {
                var content = _fileHelperService.ReadText(FILENAME);

                if (!string.IsNullOrEmpty(content))
                {
                    // An empty or missing file keeps the empty dictionary created in the
                    // constructor.
                    _properties = JsonConvert.DeserializeObject<IDictionary<string, string>>(content);
                }

                _needLoad = false;
            }
        }

        private void SaveProperties()
        {
            // Serializing outside the lock keeps it held only for the write, and setting
            // _latestContent here means a pending background write saves this same state.
            var serializeObject = JsonConvert.SerializeObject(_properties);
            lock (_saveLock)
            {
                _latestContent = serializeObject;
                _fileHelperService.SaveText(FILENAME, serializeObject);
            }
        }
    }
}
