// Stand-in for Xamarin.Essentials' MainThread: the main thread is the calling thread, so every action runs inline.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// Always true here, unlike Xamarin.Essentials, which reports whether the caller is on the
        /// UI thread.
        /// </summary>
        public static bool IsMainThread => true;

        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            try
            {
                return Task.FromResult(func());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            try
            {
                return funcTask();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            try
            {
                return funcTask();
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }
    }
}
