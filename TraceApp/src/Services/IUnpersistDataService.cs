using System.Threading.Tasks;

namespace TraceApp.Services
{
    /// <summary>
    /// Key/value properties kept in a file of the app.
    /// </summary>
    public interface IUnpersistDataService
    {
        void ClearProperties();

        bool ContainProperty(string key);

        T GetProperty<T>(string key);

        T GetProperty<T>(string key, T defaultValue);

        void RemoveProperty(string key);

        Task SavePropertyAsync<T>(string key, T data);
    }
}
