/*
 * Gives no safe-area adjustment on Android: padding is always zero and SetSafeArea does nothing.
 */
using TraceApp.Services.Interfaces;
using Xamarin.Forms;

namespace TraceApp.Droid.Services
{
	public class ScreenPaddingService : IScreenPaddingService
	{
		public Thickness GetSafePadding(BindableObject page)
		{
			return new Thickness(0);
		}

		public void SetSafeArea(BindableObject page)
		{
		}
	}
}
