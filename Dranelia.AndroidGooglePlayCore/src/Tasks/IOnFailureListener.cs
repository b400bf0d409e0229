/*
 * Binds a Java failure callback whose one method receives the error as Java.Lang.Exception, a Java
 * exception object rather than a System.Exception.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Tasks
{
    /// <summary>
    /// Unlike the success and completion listeners, this declares no Java type parameter, because
    /// its argument type is fixed.
    /// </summary>
    [global::Android.Runtime.Register("com/google/android/play/core/tasks/OnFailureListener", "", "Com.Google.Android.Play.Core.Tasks.IOnFailureListenerInvoker")]
    public interface IOnFailureListener : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        [global::Android.Runtime.Register("onFailure", "(Ljava/lang/Exception;)V", "GetOnFailure_Ljava_lang_Exception_Handler:Com.Google.Android.Play.Core.Tasks.IOnFailureListenerInvoker, Dranelia.AndroidGooglePlayCore")]
        void OnFailure(Java.Lang.Exception p0);
    }
}
