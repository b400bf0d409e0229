/*
 * Forwards log entries and exceptions to App Center. Trace sends an Analytics event named with the
 * level and text, with a timestamp property. TraceException calls Trace at Exception level, then
 * reports the exception to Crashes with its type, message, stack and current network access.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using Xamarin.Essentials;

namespace TraceApp.Services
{
    public class LoggerService : ILoggerService
    {
        private readonly IUiService _uiService;

        public LoggerService(IUiService uiService)
        {
            _uiService = uiService ?? throw new ArgumentNullException("uiService");
        }

        public void Trace(LoggerLevel level, string info)
        {
            string sCurrentDateTime = DateTime.Now.ToString();
            string message = string.Format("[{0}] - {1} - {2}", LoggerLevelString.ToLoggerTag(level), sCurrentDateTime, info);
            Analytics.TrackEvent(
                string.Format("[{0}]: {1}", level, info),
                new Dictionary<string, string> { { "timestamp", sCurrentDateTime } });
        }


        public void TraceException(Exception exception)
        {
            // The keys keep their trailing " : " text as written, and the network value reads like
            // " is Internet".
            var properties = new Dictionary<string, string>
                {
                    { "Type : ", exception.GetType().ToString() },
                    { "Message : ", exception.Message },
                    { "Stack : ", exception.StackTrace },
                    { "Network", " is " + Connectivity.NetworkAccess.ToString() }
                };
            Trace(LoggerLevel.Exception, exception.ToString());

            Crashes.TrackError(exception, properties);
        }
    }
}
