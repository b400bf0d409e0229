/*
 * Binds a generic Java listener interface whose single callback receives state updates. The C#
 * interface is not generic, so each update arrives as Java.Lang.Object and implementers must cast
 * it to the concrete state type.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Listener
{
    /// <summary>
    /// The JavaTypeParameters attribute below keeps the Java type parameter name StateT, which the
    /// non-generic C# declaration does not carry.
    /// </summary>
    [global::Android.Runtime.Register("com/google/android/play/core/listener/StateUpdatedListener", "", "Com.Google.Android.Play.Core.Listener.IStateUpdatedListenerInvoker")]
    [Java.Interop.JavaTypeParameters(new string[] { "StateT" })]
    public interface IStateUpdatedListener : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        // The (Ljava/lang/Object;)V signature shows StateT erased to Object across JNI.
        [global::Android.Runtime.Register("onStateUpdate", "(Ljava/lang/Object;)V", "GetOnStateUpdate_Ljava_lang_Object_Handler:Com.Google.Android.Play.Core.Listener.IStateUpdatedListenerInvoker, Dranelia.AndroidGooglePlayCore")]
        void OnStateUpdate(Java.Lang.Object p0);
    }
}
