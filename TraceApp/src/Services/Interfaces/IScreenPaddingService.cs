using Xamarin.Forms;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The screen's safe-area padding for a page.
    /// </summary>
    public interface IScreenPaddingService
    {
        Thickness GetSafePadding(BindableObject page);

        void SetSafeArea(BindableObject page);
    }
}
