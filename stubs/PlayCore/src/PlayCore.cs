// Stand-in for the Play Core library (Xamarin.Google.Android.Play.Core, not served): the split-install
// session state and status, tasks, requests, options, listeners and asset-pack types that
// Dranelia.AndroidNativeBinding, Dranelia.AndroidGooglePlayCore and TraceApp.Droid name. No Play Store is on
// this device, so nothing produces a session state by itself.
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Android.Play.Core.Splitinstall
{
    /// <summary>
    /// Unlike the real abstract class, this one can be built directly and has no sessionId,
    /// errorCode or moduleNames accessors.
    /// </summary>
    [Register("com/google/android/play/core/splitinstall/SplitInstallSessionState", DoNotGenerateAcw = true)]
    public class SplitInstallSessionState : Java.Lang.Object
    {
        private readonly int _status;
        private readonly IList<string> _languages;
        private readonly long _bytesDownloaded;
        private readonly long _totalBytesToDownload;

        public SplitInstallSessionState(int status, IList<string> languages, long bytesDownloaded, long totalBytesToDownload)
        {
            _status = status;
            _languages = languages ?? new List<string>();
            _bytesDownloaded = bytesDownloaded;
            _totalBytesToDownload = totalBytesToDownload;
        }

        public int Status()
        {
            return _status;
        }

        public IList<string> Languages()
        {
            return _languages;
        }

        public long BytesDownloaded()
        {
            return _bytesDownloaded;
        }

        public long TotalBytesToDownload()
        {
            return _totalBytesToDownload;
        }
    }

    public static class SplitInstallSessionStatus
    {
        public const int Unknown = 0;
        public const int Pending = 1;
        public const int Downloading = 2;
        public const int Downloaded = 3;
        public const int Installing = 4;
        public const int Installed = 5;
        public const int Failed = 6;
        public const int Canceled = 7;
        public const int RequiresUserConfirmation = 8;
        public const int Canceling = 9;
    }

    [Register("com/google/android/play/core/splitinstall/SplitInstallRequest", DoNotGenerateAcw = true)]
    public class SplitInstallRequest : Java.Lang.Object
    {
    }

    [Register("com/google/android/play/core/splitinstall/SplitInstallStateUpdatedListener", "", "")]
    public interface ISplitInstallStateUpdatedListener : IJavaObject, IJavaPeerable
    {
        void OnStateUpdate(SplitInstallSessionState state);
    }
}

namespace Com.Google.Android.Play.Core.Splitinstall.Model
{
    /// <summary>
    /// Holds only three codes; the real class has more, such as network and access-denied errors.
    /// </summary>
    public static class SplitInstallErrorCode
    {
        public const int NoError = 0;
        public const int ActiveSessionsLimitExceeded = -1;
        public const int ModuleUnavailable = -2;
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    /// <summary>
    /// Empty here; a real Play Core task reports completion and its result, and takes success and
    /// failure listeners.
    /// </summary>
    [Register("com/google/android/play/core/tasks/Task", DoNotGenerateAcw = true)]
    public class Task : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Play.Core.Appupdate
{
    [Register("com/google/android/play/core/appupdate/AppUpdateOptions", DoNotGenerateAcw = true)]
    public class AppUpdateOptions : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Play.Core.Install
{
    [Register("com/google/android/play/core/install/InstallStateUpdatedListener", "", "")]
    public interface IInstallStateUpdatedListener : IJavaObject, IJavaPeerable
    {
    }
}

namespace Com.Google.Android.Play.Core.Assetpacks
{
    [Register("com/google/android/play/core/assetpacks/AssetPackStates", DoNotGenerateAcw = true)]
    public class AssetPackStates : Java.Lang.Object
    {
    }

    [Register("com/google/android/play/core/assetpacks/AssetPackLocation", DoNotGenerateAcw = true)]
    public class AssetPackLocation : Java.Lang.Object
    {
    }

    [Register("com/google/android/play/core/assetpacks/AssetLocation", DoNotGenerateAcw = true)]
    public class AssetLocation : Java.Lang.Object
    {
    }

    [Register("com/google/android/play/core/assetpacks/AssetPackStateUpdateListener", "", "")]
    public interface IAssetPackStateUpdateListener : IJavaObject, IJavaPeerable
    {
    }
}
