using System.Collections.Generic;
using System.Globalization;
using TraceApp.DAL;
using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The platform's culture: the device language, the app's chosen one and the language packs.
    /// </summary>
    public interface ILocalize
    {
        void RegisterLogger(ILoggerService loggerService);

        void InstallLocale(IEnumerable<Lang> languages);

        void Clear();

        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
