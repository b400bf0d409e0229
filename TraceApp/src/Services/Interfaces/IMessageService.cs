namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Short messages shown to the user over the current page (toasts).
    /// </summary>
    public interface IMessageService
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}
