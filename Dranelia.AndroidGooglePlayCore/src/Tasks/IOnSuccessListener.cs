/*
 * Binds a generic Java success callback whose single method receives the result. ResultT survives
 * only as metadata, so the value arrives as Java.Lang.Object and must be cast by the implementer.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Tasks
{
    [global::Android.Runtime.Register("com/google/android/play/core/tasks/OnSuccessListener", "", "Com.Google.Android.Play.Core.Tasks.IOnSuccessListenerInvoker")]
    [Java.Interop.JavaTypeParameters(new string[] { "ResultT" })]
    public interface IOnSuccessListener : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        // The (Ljava/lang/Object;)V signature reflects ResultT erased to Object across JNI.
        [global::Android.Runtime.Register("onSuccess", "(Ljava/lang/Object;)V", "GetOnSuccess_Ljava_lang_Object_Handler:Com.Google.Android.Play.Core.Tasks.IOnSuccessListenerInvoker, Dranelia.AndroidGooglePlayCore")]
        void OnSuccess(Java.Lang.Object p0);
    }
}
