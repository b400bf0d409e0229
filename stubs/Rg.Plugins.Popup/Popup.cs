// Stand-in for Rg.Plugins.Popup (not served here): PopupPage, PopupNavigation.Instance and the
// INavigation extensions. A popup is kept on the popup stack and shown as a modal page through
// Forms navigation.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        static readonly Lazy<PopupNavigation> _instance = new Lazy<PopupNavigation>(() => new PopupNavigation());

        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public static IPopupNavigation Instance => _instance.Value;

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page, bool animate = true) => PushAsync(CurrentNavigation(), page, animate);

        public Task PopAsync(bool animate = true) => PopAsync(CurrentNavigation(), animate);

        internal async Task PushAsync(INavigation navigation, PopupPage page, bool animate)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            if (_popupStack.Contains(page))
            {
                throw new InvalidOperationException("The popup is on the popup stack already.");
            }
            _popupStack.Add(page);
            // This stub pushes the popup as a modal page on the given Forms navigation, so it also
            // joins ModalStack; Rg.Plugins.Popup itself shows popups on a platform layer above the
            // app.
            await navigation.PushModalAsync(page, animate);
        }

        internal async Task PopAsync(INavigation navigation, bool animate)
        {
            if (_popupStack.Count == 0)
            {
                throw new InvalidOperationException("The popup stack is empty.");
            }
            var page = _popupStack[_popupStack.Count - 1];
            _popupStack.RemoveAt(_popupStack.Count - 1);
            if (navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == page)
            {
                await navigation.PopModalAsync(animate);
            }
        }

        static INavigation CurrentNavigation() =>
            Application.Current?.NavigationProxy ?? throw new InvalidOperationException("There is no current Application.");
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            ((PopupNavigation)PopupNavigation.Instance).PushAsync(navigation, page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) =>
            ((PopupNavigation)PopupNavigation.Instance).PopAsync(navigation, animate);
    }
}
