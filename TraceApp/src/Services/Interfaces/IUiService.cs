/*
 * Declares the UI helpers the app calls through: alerts and action sheets that return the user's
 * choice asynchronously, a keyed property store with typed save, get, delete and clear,
 * main-thread dispatch, and lookup of embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    public interface IUiService
    {
        Task<bool> Alert(string caption, string message, string accept, string cancel);
        Task OkAlert(string caption, string message);
        Task<bool> YesNoAlert(string caption, string message);

        Task SavePropertyAsync<T>(string key, T data);
        Task SavePropertyAsync<T>(string key, T data, bool shouldPersist);
        T GetProperty<T>(string key);
        T GetProperty<T>(string key, T defaultValue);
        Task DeletePropertyAsync(string key);
        Task ClearProperties();
        void BeginInvokeOnMainThread(Action action);
        IEnumerable<string> GetEmbeddedResourcePath(string resourcePath);
        Task<string> FindResourceAsync(string folderPath, string resourceName);
        Task<string> DisplayActionSheet(string title, params string[] buttons);
        Task<string> DisplayActionSheet(string title, string cancel = "", string destruction = "", params string[] buttons);
        /// <summary>
        /// Returns a Task the caller can await, whereas BeginInvokeOnMainThread returns nothing to
        /// wait on.
        /// </summary>
        Task InvokeOnMainThreadAsync(Action action);
    }
}
