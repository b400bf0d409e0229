/*
 * Hides the soft keyboard for the focused view of the injected context; nothing happens unless
 * that context is an Activity.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using TraceApp.Services;

namespace TraceApp.Droid.Services
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class KeyboardService : IKeyboardService
    {
        readonly Context _context;

        public KeyboardService(Context context)
        {
            _context = context;
        }

        public void Hide()
        {
            if (_context.GetSystemService(Context.InputMethodService) is InputMethodManager inputManager)
            {
                if (_context is Activity activity)
                {
                    // When no view has focus the token is null and is still passed to the input
                    // manager.
                    var token = activity.CurrentFocus?.WindowToken;
                    inputManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                    // Clearing focus on the decor view removes focus from whichever view held it.
                    activity.Window.DecorView.ClearFocus();
                }
            }
        }

    }
}
