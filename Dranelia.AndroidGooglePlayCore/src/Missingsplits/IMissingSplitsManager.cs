/*
 * Binds a Java interface with two members that check for and act on missing required splits. Both
 * return a Java boolean (Z) through JNI.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Missingsplits
{
    [global::Android.Runtime.Register("com/google/android/play/core/missingsplits/MissingSplitsManager", "", "Com.Google.Android.Play.Core.Missingsplits.IMissingSplitsManagerInvoker")]
    public interface IMissingSplitsManager : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// Java isMissingRequiredSplits has no parameters and an is prefix, so the binding exposes
        /// it as a get-only bool property.
        /// </summary>
        bool IsMissingRequiredSplits
        {
            [global::Android.Runtime.Register("isMissingRequiredSplits", "()Z", "GetIsMissingRequiredSplitsHandler:Com.Google.Android.Play.Core.Missingsplits.IMissingSplitsManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// This stays a method rather than a property because its Java name is not a getter form.
        /// </summary>
        [global::Android.Runtime.Register("disableAppIfMissingRequiredSplits", "()Z", "GetDisableAppIfMissingRequiredSplitsHandler:Com.Google.Android.Play.Core.Missingsplits.IMissingSplitsManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool DisableAppIfMissingRequiredSplits();
    }
}
