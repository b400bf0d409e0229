/*
 * Exposes a Java asset-pack manager interface to C#, mapping each member to its Java method and
 * JNI signature through Register attributes. Pack names travel as C# string lists, which are
 * converted to java/util/List. Fetch, GetPackStates, RemovePack and ShowCellularDataConfirmation
 * return a Play Core Task. Cancel, GetAssetLocation and GetPackLocation return their result
 * objects directly. IAssetPackStateUpdateListener objects are added with RegisterListener and
 * removed with UnregisterListener, and ClearListeners takes no listener argument.
 */
using System;
using Android.Runtime;

namespace Com.Google.Android.Play.Core.Assetpacks
{
    [global::Android.Runtime.Register("com/google/android/play/core/assetpacks/AssetPackManager", "", "Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker")]
    public interface IAssetPackManager : global::Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// The Java getter returns java/util/Map, which surfaces here as an IDictionary keyed by
        /// string with AssetPackLocation values.
        /// </summary>
        System.Collections.Generic.IDictionary<string, AssetPackLocation> PackLocations
        {
            [global::Android.Runtime.Register("getPackLocations", "()Ljava/util/Map;", "GetGetPackLocationsHandler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
            get;
        }

        /// <summary>
        /// Unlike Fetch, the JNI signature returns AssetPackStates directly rather than a Task, so
        /// the value is in hand when the call returns.
        /// </summary>
        [global::Android.Runtime.Register("cancel", "(Ljava/util/List;)Lcom/google/android/play/core/assetpacks/AssetPackStates;", "GetCancel_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        AssetPackStates Cancel(System.Collections.Generic.IList<string> p0);

        [global::Android.Runtime.Register("clearListeners", "()V", "GetClearListenersHandler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void ClearListeners();

        [global::Android.Runtime.Register("fetch", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetFetch_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task Fetch(System.Collections.Generic.IList<string> p0);

        /// <summary>
        /// Both arguments are Java strings per (Ljava/lang/String;Ljava/lang/String;). Their order
        /// must match the Java method, and the compiler cannot catch a swap.
        /// </summary>
        [global::Android.Runtime.Register("getAssetLocation", "(Ljava/lang/String;Ljava/lang/String;)Lcom/google/android/play/core/assetpacks/AssetLocation;", "GetGetAssetLocation_Ljava_lang_String_Ljava_lang_String_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        AssetLocation GetAssetLocation(string p0, string p1);

        [global::Android.Runtime.Register("getPackLocation", "(Ljava/lang/String;)Lcom/google/android/play/core/assetpacks/AssetPackLocation;", "GetGetPackLocation_Ljava_lang_String_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        AssetPackLocation GetPackLocation(string p0);

        [global::Android.Runtime.Register("getPackStates", "(Ljava/util/List;)Lcom/google/android/play/core/tasks/Task;", "GetGetPackStates_Ljava_util_List_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task GetPackStates(System.Collections.Generic.IList<string> p0);

        /// <summary>
        /// This pairs with UnregisterListener below, which takes the same listener type.
        /// </summary>
        [global::Android.Runtime.Register("registerListener", "(Lcom/google/android/play/core/assetpacks/AssetPackStateUpdateListener;)V", "GetRegisterListener_Lcom_google_android_play_core_assetpacks_AssetPackStateUpdateListener_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void RegisterListener(IAssetPackStateUpdateListener p0);

        [global::Android.Runtime.Register("removePack", "(Ljava/lang/String;)Lcom/google/android/play/core/tasks/Task;", "GetRemovePack_Ljava_lang_String_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task RemovePack(string p0);

        /// <summary>
        /// This needs an Activity and returns a Task, so its outcome arrives asynchronously through
        /// that Task.
        /// </summary>
        [global::Android.Runtime.Register("showCellularDataConfirmation", "(Landroid/app/Activity;)Lcom/google/android/play/core/tasks/Task;", "GetShowCellularDataConfirmation_Landroid_app_Activity_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        Com.Google.Android.Play.Core.Tasks.Task ShowCellularDataConfirmation(global::Android.App.Activity p0);

        [global::Android.Runtime.Register("unregisterListener", "(Lcom/google/android/play/core/assetpacks/AssetPackStateUpdateListener;)V", "GetUnregisterListener_Lcom_google_android_play_core_assetpacks_AssetPackStateUpdateListener_Handler:Com.Google.Android.Play.Core.Assetpacks.IAssetPackManagerInvoker, Dranelia.AndroidGooglePlayCore")]
        void UnregisterListener(IAssetPackStateUpdateListener p0);
    }
}
