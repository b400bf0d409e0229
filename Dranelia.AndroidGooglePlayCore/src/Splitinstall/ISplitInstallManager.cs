/*
 * Gives C# access to a Java split-install manager through JNI, with each member pinned to its Java
 * method and signature by a Register attribute. Module names go in as string lists and languages
 * as Java.Util.Locale lists, both converted to java/util/List. Installed modules and languages
 * come back as string collections built from java/util/Set. StartInstall, the deferred calls,
 * CancelInstall and the session-state members return a Play Core Task, while the
 * confirmation-dialog overloads return a boolean directly. State updates go to listeners passed to
 * RegisterListener.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Splitinstall
{
    [global::Android.Runtime.Register("com/google/android/play/core/splitinstall/SplitInstallManager", "", "Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker")]
    public interface ISplitInstallManager : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// Because this is backed by java/util/Set, the collection holds each language string at
        /// most once.
        /// </summary>
        System.Collections.Generic.ICollection<string> InstalledLanguages
        {
            [global::Android.Runtime.Register("getInstalledLanguages", "()Ljava/util/Set;", "GetGetInstalledLanguagesHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// This is also built from java/util/Set, so each module name appears at most once.
        /// </summary>
        System.Collections.Generic.ICollection<string> InstalledModules
        {
            [global::Android.Runtime.Register("getInstalledModules", "()Ljava/util/Set;", "GetGetInstalledModulesHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// This is a property because getSessionStates takes no arguments. It yields a Task rather
        /// than a list, so the states are read through that Task.
        /// </summary>
        Com.Google.Android.Play.Core.Tasks.Task SessionStates
        {
            [global::Android.Runtime.Register("getSessionStates", "()Lcom/google/android/play/core/tasks/Task;", "GetGetSessionStatesHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// The argument crosses JNI as a Java int (I), and the result is a Task.
        /// </summary>
        [global::Android.Runtime.Register("cancelInstall", "(I)Lcom/google/android/play/core/tasks/Task;", "GetCancelInstall_IHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task CancelInstall(int p0);

        /// <summary>
        /// Module names are passed as strings. Language changes use the Locale-typed methods below.
        /// </summary>
        [global::Android.Runtime.Register("deferredInstall", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetDeferredInstall_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task DeferredInstall(System.Collections.Generic.IList<string> p0);

        /// <summary>
        /// This takes IList&lt;Java.Util.Locale&gt;, not strings, so languages must be wrapped in
        /// Locale objects, and passing module-name strings will not compile.
        /// </summary>
        [global::Android.Runtime.Register("deferredLanguageInstall", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetDeferredLanguageInstall_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task DeferredLanguageInstall(System.Collections.Generic.IList<Java.Util.Locale> p0);

        [global::Android.Runtime.Register("deferredLanguageUninstall", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetDeferredLanguageUninstall_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task DeferredLanguageUninstall(System.Collections.Generic.IList<Java.Util.Locale> p0);

        [global::Android.Runtime.Register("deferredUninstall", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetDeferredUninstall_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task DeferredUninstall(System.Collections.Generic.IList<string> p0);

        /// <summary>
        /// This is the singular counterpart of SessionStates: it takes an int and returns a Task,
        /// so it stays a method.
        /// </summary>
        [global::Android.Runtime.Register("getSessionState", "(I)Lcom/google/android/play/core/tasks/Task;", "GetGetSessionState_IHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task GetSessionState(int p0);

        /// <summary>
        /// This pairs with UnregisterListener, which takes the same listener type.
        /// </summary>
        [global::Android.Runtime.Register("registerListener", "(Lcom/google/android/play/core/splitinstall/SplitInstallStateUpdatedListener;)V", "GetRegisterListener_Lcom_google_android_play_core_splitinstall_SplitInstallStateUpdatedListener_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void RegisterListener(ISplitInstallStateUpdatedListener p0);

        /// <summary>
        /// Two startConfirmationDialogForResult overloads share the Java name and differ in whether
        /// an Activity or an IIntentSenderForResultStarter is passed. Both return a Java boolean
        /// (Z) directly instead of a Task.
        /// </summary>
        [global::Android.Runtime.Register("startConfirmationDialogForResult", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;Landroid/app/Activity;I)Z", "GetStartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_IHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartConfirmationDialogForResult(SplitInstallSessionState p0, global::Android.App.Activity p1, int p2);

        /// <summary>
        /// This overload takes an IIntentSenderForResultStarter in the Activity's place, with the
        /// int still last.
        /// </summary>
        [global::Android.Runtime.Register("startConfirmationDialogForResult", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;Lcom/google/android/play/core/common/IntentSenderForResultStarter;I)Z", "GetStartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Lcom_google_android_play_core_common_IntentSenderForResultStarter_IHandler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        bool StartConfirmationDialogForResult(SplitInstallSessionState p0, Com.Google.Android.Play.Core.Common.IIntentSenderForResultStarter p1, int p2);

        /// <summary>
        /// Unlike the deferred calls, this takes a single SplitInstallRequest object rather than a
        /// list.
        /// </summary>
        [global::Android.Runtime.Register("startInstall", "(Lcom/google/android/play/core/splitinstall/SplitInstallRequest;)Lcom/google/android/play/core/tasks/Task;", "GetStartInstall_Lcom_google_android_play_core_splitinstall_SplitInstallRequest_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task StartInstall(SplitInstallRequest p0);

        [global::Android.Runtime.Register("unregisterListener", "(Lcom/google/android/play/core/splitinstall/SplitInstallStateUpdatedListener;)V", "GetUnregisterListener_Lcom_google_android_play_core_splitinstall_SplitInstallStateUpdatedListener_Handler:Com.Google.Android.Play.Core.Splitinstall.ISplitInstallManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void UnregisterListener(ISplitInstallStateUpdatedListener p0);
    }
}
