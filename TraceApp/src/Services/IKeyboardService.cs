namespace TraceApp.Services
{
    /// <summary>
    /// The on-screen keyboard.
    /// </summary>
    public interface IKeyboardService
    {
        void Hide();
    }
}
