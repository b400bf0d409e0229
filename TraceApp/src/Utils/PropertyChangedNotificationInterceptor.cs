/*
 * Runs a property-change action on the UI thread: it is invoked at once when the caller is already
 * on the main thread, and otherwise queued with BeginInvokeOnMainThread, so the caller returns
 * before it runs.
 */
using System;
using Xamarin.Essentials;

namespace TraceApp.Utils
{
    public static class PropertyChangedNotificationInterceptor
    {
        public static void Intercept(object target, Action onPropertyChangedAction,
            string propertyName)
        {
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(onPropertyChangedAction);
                return;
            }

            onPropertyChangedAction.Invoke();
        }
    }
}
