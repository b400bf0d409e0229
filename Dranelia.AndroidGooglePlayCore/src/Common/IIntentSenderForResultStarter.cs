/*
 * Declares a C# view of a one-method Java callback interface. The app-update and split-install
 * bindings accept it in place of an Activity, which lets the implementer decide how the
 * IntentSender is launched.
 */
using System;
using Android.OS;
using Android.Content;

namespace Com.Google.Android.Play.Core.Common
{
    [global::Android.Runtime.Register("com/google/android/play/core/common/IntentSenderForResultStarter", "", "Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarterInvoker")]
    public interface IIntentSenderForResultStarter : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// The seven parameters map in order to IntentSender, int, Intent, int, int, int and
        /// Bundle, as the JNI signature shows. The compiler accepts any int in the four int slots,
        /// so they are easy to misorder.
        /// </summary>
        [global::Android.Runtime.Register("startIntentSenderForResult", "(Landroid/content/IntentSender;ILandroid/content/Intent;IIILandroid/os/Bundle;)V", "GetStartIntentSenderForResult_Landroid_content_IntentSender_ILandroid_content_Intent_IIILandroid_os_Bundle_Handler:Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarterInvoker, Dranelia.AndroidGooglePlayCore")]
        void StartIntentSenderForResult(global::Android.Content.IntentSender p0, int p1, global::Android.Content.Intent p2, int p3, int p4, int p5, global::Android.OS.Bundle p6);
    }
}
