/*
 * Launcher activity with the splash theme that immediately starts MainActivity, copying any extras
 * from its own launch intent so that data reaches MainActivity. NoHistory drops it from the back
 * stack once it is left.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.Threading.Tasks;

namespace TraceApp.Droid
{
	[Activity(Label = "CONNECT Conrivo", Name= "com.teltalin.traceapp.splashscreen", Theme = "@style/splashscreen", MainLauncher = true, NoHistory = true,
	Exported = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected override async void OnResume()
		{
			base.OnResume();
			await StartMainActivity();
		}

		async Task StartMainActivity()
		{
			var intent = new Intent(Application.Context, typeof(MainActivity));
			if (Intent?.Extras != null)
			{
				intent.PutExtras(Intent.Extras);
			}

			StartActivity(intent);
		}
	}
}
