namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The beep that guides the user when finding a position again.
    /// </summary>
    public interface IAudioService
    {
        bool PlayBeep(int freq);

        void Stop();
    }
}
