/*
 * Chooses the app's UI culture and applies it to the localizer and to AppResources. A language
 * stored under "CurrentLang" wins; otherwise the device language is matched to a Lang member, and
 * that choice is saved.
 */
using System;
using System.Globalization;
using System.Linq;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;

namespace TraceApp.Services
{
    public class LanguageService : ILanguageService
    {
        private readonly ILocalize _localizeService;
        private readonly IUiService _uiService;
        private readonly ILoggerService _loggerService;

        public LanguageService(ILocalize localizeService, IUiService uiService,
                               ILoggerService loggerService)
        {
            _localizeService = localizeService ?? throw new ArgumentNullException("localizeService");
            _uiService = uiService ?? throw new ArgumentNullException("uiService");
            _loggerService = loggerService ?? throw new ArgumentNullException("loggerService");
        }

        public void ManageLanguage()
        {
            _localizeService.RegisterLogger(_loggerService);
            _localizeService.InstallLocale(Enum.GetValues(typeof(Lang)).Cast<Lang>());
            _localizeService.Clear();
            Lang? langue = _uiService.GetProperty<Lang?>("CurrentLang");

            CultureInfo ci = null;
            if (!langue.HasValue)
            {
                ci = _localizeService.GetCurrentCultureInfo();
                // The device's two-letter ISO code, e.g. "fr", is compared with each Lang name
                // ignoring case. No match falls back to ENPS, and Single throws if two members
                // match.
                var items = Business.AttributeHelper.EnumToList<Lang>().Where(x => string.Compare(ci.TwoLetterISOLanguageName, x.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
                var defaultlang = Lang.ENPS;
                if (items.Count() > 0)
                    defaultlang = items.Single();
                // The save is queued on the main thread and not awaited, so the culture can be
                // applied before the value is stored.
                _uiService.BeginInvokeOnMainThread(async () =>
                {
                    await _uiService.SavePropertyAsync<Lang>("CurrentLang", defaultlang);
                });
                ci = new CultureInfo(defaultlang.ToString());
            }
            else
                ci = new CultureInfo(langue.ToString());

            _localizeService.SetLocale(ci);

            AppResources.Culture = ci;
        }
    }
}
