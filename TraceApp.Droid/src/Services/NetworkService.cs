/*
 * Reports whether an active network exists and is connected; the property pattern yields false
 * when ActiveNetworkInfo is null.
 */
using Android.App;
using Android.Content;
using Android.Net;
using TraceApp.DAL;

namespace TraceApp.Droid.Services
{
    public class NetworkService : INetworkService
    {
        public bool IsConnected()
        {
            var cm = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var activeNetwork = cm.ActiveNetworkInfo;
            return activeNetwork is {IsConnected: true};
        }
    }
}
