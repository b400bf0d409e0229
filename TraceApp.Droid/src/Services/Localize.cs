/*
 * Keeps the app's chosen culture, requests missing language packs through Play split install and
 * checks the bonded Bluetooth devices for one name. SetLocale applies a culture to the current
 * thread and stores it in a static field, and GetCurrentCultureInfo reapplies it on any thread
 * whose culture differs. InstallLocale creates the install helper lazily, compares the requested
 * languages with the installed ones and requests only the missing ones, with the outcome reported
 * through HandleInstallResult. RegisterLogger must be called before InstallLocale, because both it
 * and the result callback log through the registered logger.
 */
using Android.Bluetooth;
using Com.Dranelia.Amotusnative;
using Com.Google.Android.Play.Core.Splitinstall;
using Com.Google.Android.Play.Core.Splitinstall.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using TraceApp.DAL;
using TraceApp.Droid.Utils;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using Xamarin.Forms;

namespace TraceApp.Droid.Services
{
    public class Localize : ILocalize
    {
        /// <summary>
        /// Static, so the chosen culture is shared by every instance; null means no override, and
        /// the thread culture is used as is.
        /// </summary>
        private static CultureInfo _ci;
        private ILoggerService _loggerService;
        private DroidInstallModules _modules;

        public void RegisterLogger(ILoggerService loggerService)  {
            _loggerService = loggerService;
        }

           
        public void Clear() {
            _ci = null;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            _ci = ci;
        }

        /// <summary>
        /// Tracks how far InstallLocale got, so a logged failure names the step that threw.
        /// </summary>
        public enum AndroidInstallFlow
        {
            CREATE_OBJ,
            LOAD_LANGUAGES,
            INSTALL_LANGUAGES
        }

        public void InstallLocale(IEnumerable<Lang> languages) {
            var step = AndroidInstallFlow.CREATE_OBJ;
            try
            {
                if (_modules == null)
                {
                    _modules = new DroidInstallModules(Android.App.Application.Context, HandleInstallResult);
                }
                step = AndroidInstallFlow.LOAD_LANGUAGES;

                var installed = _modules.GetInstalledLanguages();
                _loggerService.TraceDebug($"Installed languages: {string.Join(", ", installed)}");
                // Matching is case-insensitive because both sides are lowercased, e.g. an enum
                // member named De matches an installed "de"; missing codes are added in their
                // original case.
                installed = installed.Select(s => s.ToLower()).ToList();
                var toinstall = new List<string>();
                foreach (var l in languages)
                {
                    var code = l.ToString("f");
                    if (!installed.Contains(code.ToLower()))
                    {
                        toinstall.Add(l.ToString("f"));
                    }
                }
                _loggerService.TraceDebug($"Need to be installed languages: {string.Join(", ", toinstall)}");
                step = AndroidInstallFlow.INSTALL_LANGUAGES;
                // Progress is reset before each request; the helper's OnStateUpdate raises it
                // while downloading.
                _modules.DownloadProgress = 0;
                _modules.RequestAdditionalLanguages(toinstall);
            }
            catch (Exception ex)
            {
                _loggerService.TraceWarning($"Fail to update languages at step: {step.ToString("f")}");
                _loggerService.TraceException(ex);
            }
        }

        public void HandleInstallResult(bool success, IList<string> languages) {
            _loggerService.TraceDebug($"Language install result success: {success} for: {string.Join(", ", languages)}");
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var ci = Thread.CurrentThread.CurrentCulture;
            // Only Name is compared, e.g. a thread on "en-US" after "fr-FR" was chosen is switched
            // to "fr-FR".
            if (_ci != null && ci.Name != _ci.Name) {
                ci = _ci;
                SetLocale(ci);
            }
            return ci;
        }

        /// <summary>
        /// True only if a bonded device has exactly the listed name; this checks pairing, not an
        /// active connection.
        /// </summary>
        public bool GetLeicaConnection()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            bool connected = false;

            foreach (BluetoothDevice bondedDevice in bluetoothAdapter.BondedDevices)
            {
                if(bondedDevice.Name == "#208464 GG04 plus")
                {
                    connected = true;
                    break;
                }
            }

            return connected;
        }
    }

}
