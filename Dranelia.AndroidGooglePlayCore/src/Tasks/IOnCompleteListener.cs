/*
 * Binds a generic Java completion callback whose single method receives the finished Play Core
 * Task. The Java type parameter ResultT is kept only as metadata, so the C# method sees the
 * non-generic Task.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Tasks
{
    [global::Android.Runtime.Register("com/google/android/play/core/tasks/OnCompleteListener", "", "Com.Google.Android.Play.Core.Tasks.IOnCompleteListenerInvoker")]
    [Java.Interop.JavaTypeParameters(new string[] { "ResultT" })]
    public interface IOnCompleteListener : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        // The callback receives the Task itself, so the implementer inspects it for the outcome
        // instead of receiving a result value.
        [global::Android.Runtime.Register("onComplete", "(Lcom/google/android/play/core/tasks/Task;)V", "GetOnComplete_Lcom_google_android_play_core_tasks_Task_Handler:Com.Google.Android.Play.Core.Tasks.IOnCompleteListenerInvoker, Dranelia.AndroidGooglePlayCore")]
        void OnComplete(Task p0);
    }
}
