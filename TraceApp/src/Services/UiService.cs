/*
 * Wraps Xamarin.Forms application services: alerts, action sheets, key-value properties,
 * main-thread dispatch and embedded resource lookup. Properties live in two stores. Persisted
 * values are JSON strings in Application.Current.Properties, and non-persisted values are held by
 * IUnpersistDataService. Reads check the non-persisted store first, while deletes and clears touch
 * both stores and then save the persisted one. Alerts are sent to the main thread and complete
 * when the user answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using Xamarin.Forms;

namespace TraceApp.Services
{
    public class UiService : IUiService
    {
        /// <summary>
        /// The null initializer is always overwritten, since the constructor throws when given
        /// null.
        /// </summary>
        private readonly IUnpersistDataService _unpersistDataService = null;

        public UiService(IUnpersistDataService unpersistDataService)
        {
            _unpersistDataService = unpersistDataService ?? throw new ArgumentNullException(nameof(unpersistDataService));
        }

        #region Alerts

        /// <summary>
        /// The result is true when the accept button is chosen and false for cancel.
        /// </summary>
        public Task<bool> Alert(string caption, string message, string accept, string cancel)
        {
            return Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(caption, message, accept, cancel));
        }

        public Task OkAlert(string caption, string message)
        {
            // When no MainPage exists, an already completed task is returned instead of throwing.
            return Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => Application.Current.MainPage?.DisplayAlert(caption, message, AppResources.ok) ?? Task.FromResult(true));
        }

        public Task<bool> YesNoAlert(string caption, string message)
        {
            // The result is true for the yes button.
            return Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(caption, message, AppResources.yes, AppResources.no));
        }

        #endregion Alerts

        #region Properties

        /// <summary>
        /// The two-argument form always persists.
        /// </summary>
        public Task SavePropertyAsync<T>(string key, T data)
        {
            return SavePropertyAsync<T>(key, data, true);
        }

        public async Task SavePropertyAsync<T>(string key, T data, bool shouldPersist)
        {
            if (shouldPersist)
            {
                // The value is stored as JSON, so even a string is quoted: "abc" is kept as
                // "\"abc\"" and GetProperty deserializes it back.
                var serializeObject = JsonConvert.SerializeObject(data);

                if (Application.Current.Properties.ContainsKey(key))
                {
                    Application.Current.Properties[key] = serializeObject;
                }
                else
                {
                    Application.Current.Properties.Add(key, serializeObject);
                }

                // The write to Application.Current.Properties is kept only in memory until this
                // save.
                await Application.Current.SavePropertiesAsync().ConfigureAwait(false);
            }
            else
            {
                // Non-persisted values are handed over unserialized.
                await _unpersistDataService.SavePropertyAsync(key, data).ConfigureAwait(false);
            }
        }

        public T GetProperty<T>(string key)
        {
            return GetProperty<T>(key, default(T));
        }

        /// <summary>
        /// A key in the non-persisted store wins over a persisted one of the same name. Persisted
        /// values are cast to string before deserializing, so a non-string value stored there
        /// directly would throw.
        /// </summary>
        public T GetProperty<T>(string key, T defaultValue)
        {
            if (_unpersistDataService.ContainProperty(key))
            {
                return _unpersistDataService.GetProperty<T>(key);
            }

            if (Application.Current.Properties.ContainsKey(key))
            {
                return JsonConvert.DeserializeObject<T>((string)Application.Current.Properties[key]);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Removes the key from both stores and saves the persisted store whether or not anything
        /// was removed.
        /// </summary>
        public Task DeletePropertyAsync(string key)
        {
            if (_unpersistDataService.ContainProperty(key))
            {
                _unpersistDataService.RemoveProperty(key);
            }

            if (Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties.Remove(key);
            }

            return Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Both stores are emptied. Only the persisted one needs the save.
        /// </summary>
        public Task ClearProperties()
        {
            _unpersistDataService.ClearProperties();
            Application.Current.Properties.Clear();
            return Application.Current.SavePropertiesAsync();
        }

        #endregion Properties

        #region Threading

        /// <summary>
        /// Queues the action without waiting, unlike InvokeOnMainThreadAsync, which completes after
        /// the action has run.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(action);
        }

        public async Task InvokeOnMainThreadAsync(Action action)
        {
            await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(action);
        }

        #endregion Threading

        #region Resources

        /// <summary>
        /// Matches resource names by prefix, ignoring case under the current culture. For example,
        /// "TraceApp.Assets.Product" matches "TraceApp.Assets.Product.x.png". It throws when
        /// nothing matches and returns the names sorted.
        /// </summary>
        public IEnumerable<string> GetEmbeddedResourcePath(string resourcePath)
        {
            var items = typeof(UiService).GetTypeInfo().Assembly.GetManifestResourceNames().Where(x => x.StartsWith(resourcePath, StringComparison.CurrentCultureIgnoreCase));

            if (!items.Any())
            {
                throw new Exception($"Resource ending with {resourcePath} not found.");
            }

            //Order alphabetically
            return items.OrderBy(x => x);
        }

        /// <summary>
        /// Returns an already completed task. The first sorted name under folderPath that contains
        /// resourceName, case-sensitive, is chosen. If the folder has no resources or none contains
        /// the name, the result is an empty string.
        /// </summary>
        public Task<string> FindResourceAsync(string folderPath, string resourceName)
        {
            var tcs = new TaskCompletionSource<string>();

            try
            {
                var currentResource = GetEmbeddedResourcePath(folderPath).First(x => x.Contains(resourceName));
                tcs.SetResult(currentResource);
            }
            catch (Exception)
            {
                tcs.SetResult(string.Empty);
            }

            return tcs.Task;
        }

        public async Task<string> DisplayActionSheet(string title, params string[] buttons)
        {
            // Uses the localized cancel label and no destruction button.
            return await DisplayActionSheet(title, cancel: AppResources.cancel, buttons: buttons);
        }

        public async Task<string> DisplayActionSheet(string title, string cancel = null, string destruction = null, params string[] buttons)
        {
            // Returns the text of the chosen button. Unlike the alerts, this runs on the calling
            // thread.
            return await Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        #endregion Resources
    }
}
