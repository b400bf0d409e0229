/*
 * Declares the C# view of a Java app-update manager interface so .NET code can call it through
 * JNI. Each member's Register attribute pairs the C# name with a Java method name and its JNI
 * signature. It also names a handler on the invoker type, which is used when Java calls into a
 * .NET implementation. Most calls return a non-generic Play Core Task, so their results come back
 * through that task rather than as typed values. RegisterListener and UnregisterListener take the
 * same listener type, so a caller pairs them with one object.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Appupdate 
{
    /// <summary>
    /// The slash-separated Java type name is resolved at runtime, so renaming it breaks the JNI
    /// lookup. The invoker type named last wraps Java objects that implement this interface.
    /// </summary>
    [global::Android.Runtime.Register("com/google/android/play/core/appupdate/AppUpdateManager", "", "Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker")]
    public interface IAppUpdateManager : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// Java getAppUpdateInfo takes no arguments and starts with get, so it surfaces as a
        /// read-only property. Its signature, ()L...Task;, means no parameters and a Task result.
        /// </summary>
        Com.Google.Android.Play.Core.Tasks.Task AppUpdateInfo
        {
            [global::Android.Runtime.Register("getAppUpdateInfo", "()Lcom/google/android/play/core/tasks/Task;", "GetGetAppUpdateInfoHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// This takes no arguments but stays a method because its Java name has no get prefix. The
        /// outcome is reported through the returned Task.
        /// </summary>
        [global::Android.Runtime.Register("completeUpdate", "()Lcom/google/android/play/core/tasks/Task;", "GetCompleteUpdateHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task CompleteUpdate();

        /// <summary>
        /// The trailing V in the signature marks a void Java method. The listener is handed to Java
        /// as a peer object.
        /// </summary>
        [global::Android.Runtime.Register("registerListener", "(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V", "GetRegisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void RegisterListener(Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener p0);

        /// <summary>
        /// Unlike the ForResult overloads below, this returns a Task rather than a boolean, so
        /// completion is observed through that Task.
        /// </summary>
        [global::Android.Runtime.Register("startUpdateFlow", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;)Lcom/google/android/play/core/tasks/Task;", "GetStartUpdateFlow_Lcom_google_android_play_core_appupdate_AppUpdateInfo_Landroid_app_Activity_Lcom_google_android_play_core_appupdate_AppUpdateOptions_Handler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task StartUpdateFlow(AppUpdateInfo p0, global::Android.App.Activity p1, AppUpdateOptions p2);

        [global::Android.Runtime.Register("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Landroid/app/Activity;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_Landroid_app_Activity_Lcom_google_android_play_core_appupdate_AppUpdateOptions_IHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartUpdateFlowForResult(AppUpdateInfo p0, global::Android.App.Activity p1, AppUpdateOptions p2, int p3);

        /// <summary>
        /// This matches the overload above but takes an IIntentSenderForResultStarter where that
        /// one takes an Activity.
        /// </summary>
        [global::Android.Runtime.Register("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;Lcom/google/android/play/core/common/IntentSenderForResultStarter;Lcom/google/android/play/core/appupdate/AppUpdateOptions;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_Lcom_google_android_play_core_common_IntentSenderForResultStarter_Lcom_google_android_play_core_appupdate_AppUpdateOptions_IHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartUpdateFlowForResult(AppUpdateInfo p0, Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter p1, AppUpdateOptions p2, int p3);

        /// <summary>
        /// This pair puts an int before the Activity or starter and takes no AppUpdateOptions, as
        /// (AppUpdateInfo, I, Activity, I) shows. Swapping the two ints still compiles, so argument
        /// order must follow the Java signature.
        /// </summary>
        [global::Android.Runtime.Register("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILandroid/app/Activity;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILandroid_app_Activity_IHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartUpdateFlowForResult(AppUpdateInfo p0, int p1, global::Android.App.Activity p2, int p3);

        [global::Android.Runtime.Register("startUpdateFlowForResult", "(Lcom/google/android/play/core/appupdate/AppUpdateInfo;ILcom/google/android/play/core/common/IntentSenderForResultStarter;I)Z", "GetStartUpdateFlowForResult_Lcom_google_android_play_core_appupdate_AppUpdateInfo_ILcom_google_android_play_core_common_IntentSenderForResultStarter_IHandler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartUpdateFlowForResult(AppUpdateInfo p0, int p1, Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter p2, int p3);

        /// <summary>
        /// Pass the same listener object that was given to RegisterListener.
        /// </summary>
        [global::Android.Runtime.Register("unregisterListener", "(Lcom/google/android/play/core/install/InstallStateUpdatedListener;)V", "GetUnregisterListener_Lcom_google_android_play_core_install_InstallStateUpdatedListener_Handler:Com.Google.Android.Play.Core.Appupdate.IAppUpdateManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void UnregisterListener(Com.Google.Android.Play.Core.Install.IInstallStateUpdatedListener p0);
    }
}
