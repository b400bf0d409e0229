namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Picks and applies the UI language.
    /// </summary>
    public interface ILanguageService
    {
        void ManageLanguage();
    }
}
