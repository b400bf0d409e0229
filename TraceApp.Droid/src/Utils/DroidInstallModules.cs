/*
 * Extends the split-install helper to track language-pack downloads and report outcomes through a
 * callback. OnStateUpdate maps the session states. Installed reports success, and failed or
 * cancelled reports failure. A required confirmation opens the dialog on MainActivity.Current with
 * RequestId and reports failure if the dialog cannot start. Downloading sets DownloadProgress as a
 * fraction from 0 to 1.
 */
using Android.Content;
using Com.Dranelia.Amotusnative;
using Com.Google.Android.Play.Core.Splitinstall;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceApp.Droid.Utils
{
    public class DroidInstallModules : DraneliaInstallModules
    {

        private Context _context;
        private InstallCallback _callback;

        public delegate void InstallCallback(bool success, IList<string> languages);

        public float DownloadProgress { get; set; }
        public int RequestId { get; set; }

        public DroidInstallModules(
            Context context,
            InstallCallback callback) : base(context)
        {
            _context = context;
            _callback = callback;
            DownloadProgress = 0;
            RequestId = 1062896274;
        }

        public List<string> GetInstalledLanguages()
        {
            return InstalledLanguages.ToList();
        }


        /// <summary>
        /// Other statuses, such as pending or installing, change nothing here.
        /// </summary>
        public override void OnStateUpdate(SplitInstallSessionState state)
        {
            switch (state.Status())
            {
                case SplitInstallSessionStatus.Installed:
                    _callback?.Invoke(true, state.Languages().ToList());
                    break;
                case SplitInstallSessionStatus.Failed:
                case SplitInstallSessionStatus.Canceled:
                    _callback?.Invoke(false, state.Languages().ToList());
                    break;
                case SplitInstallSessionStatus.RequiresUserConfirmation:
                    if (!StartConfirmationDialogForResult(state, MainActivity.Current, RequestId))
                    {
                        _callback?.Invoke(false, state.Languages().ToList());
                    }
                    break;
                case SplitInstallSessionStatus.Downloading:
                    var totalBytes = state.TotalBytesToDownload();
                    // A zero total counts as complete, which also avoids dividing by zero;
                    // otherwise e.g. 512 of 2048 bytes gives 0.25.
                    DownloadProgress =  totalBytes == 0 ? 1 : state.BytesDownloaded() / Convert.ToSingle(totalBytes);
                    break;
            }
        }
    }


}
