// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not served here): a telemetry stand-in that writes each
// event and error to the console instead of sending it; like the SDK, a service ignores calls until it is started.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly HashSet<Type> _started = new HashSet<Type>();

        /// <summary>
        /// The app secret is ignored, and starting Crashes installs no handler for unhandled
        /// exceptions, unlike the SDK, which needs a valid secret and reports crashes on its own.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_started)
            {
                foreach (var service in services ?? Array.Empty<Type>())
                {
                    _started.Add(service);
                }
            }
            Write("Start", string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (_started)
            {
                return _started.Contains(service);
            }
        }

        internal static void Write(string what, string text)
        {
            Console.WriteLine($"[AppCenter] {what}: {text}");
        }

        internal static string Format(IDictionary<string, string> properties)
            => properties == null || properties.Count == 0 ? string.Empty : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Analytics)))
            {
                AppCenter.Write("Event", name + AppCenter.Format(properties));
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Crashes)))
            {
                AppCenter.Write("Error", exception + AppCenter.Format(properties));
            }
        }
    }
}
