/*
 * View model for a screen that shows the in-progress welding of the scanned item and lets the user
 * end it or launch another app. OnNavigatingTo loads the weldings for ScanProperty.Id, keeps the
 * first one with status Created in _weldingInprogress, and publishes a WeldingItem through Welding
 * for binding. ForcedToEndCommand marks that record Ended and navigates to WeldingViewModel, so it
 * needs OnNavigatingTo to have found a record first. LaunchMscanCommand passes a fixed parameter
 * to TryLaunchApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class WeldingAutoInProgressViewModel : ViewModelWelding
    {
        /// <summary>
        /// The record ForcedToEndCommandHandler ends by its Ref; it stays null until OnNavigatingTo
        /// finds a Created one.
        /// </summary>
        private Connection _weldingInprogress;

        private WeldingItem _welding;
        public WeldingItem Welding
        {
            get
            {
                return _welding;
            }

            set
            {
                // PropertyChanged fires only when object.Equals reports a different value, so
                // assigning the same instance notifies nothing.
                if (object.Equals(_welding, value))
                    return;
                _welding = value;
                OnPropertyChanged("Welding");
            }
        }

        private Command _forcedToEndCommand;
        public Command ForcedToEndCommand
        {
            get => _forcedToEndCommand;
            private set
            {
                if (object.Equals(_forcedToEndCommand, value))
                    return;
                _forcedToEndCommand = value;
                OnPropertyChanged("ForcedToEndCommand");
            }
        }

        private Command _launchMscanCommand;
        public Command LaunchMscanCommand
        {
            get => _launchMscanCommand;
            private set
            {
                if (object.Equals(_launchMscanCommand, value))
                    return;
                _launchMscanCommand = value;
                OnPropertyChanged("LaunchMscanCommand");
            }
        }

        public WeldingAutoInProgressViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService,
                IScanService scanService, IDecoderFactory decoderFactory, IUserService userService, IAppLinkService appLinkService, IPicturesService picturesService, IProductImageService productImageService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
        {
            // Both commands are created once here; their private setters keep the view from
            // replacing them.
            ForcedToEndCommand = new Command(async () => await ForcedToEndCommandHandler());
            LaunchMscanCommand = new Command(async () => await LaunchMscanCommandHandler());
        }

        public async override Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // A null or empty list leaves Welding and _weldingInprogress unchanged from before.
            var res = await WeldingService.GetWeldindListAsync(ScanProperty.Id);
            if (res != null && res.Any())
            {
                // Only Created counts as in progress; with several matches, First keeps the
                // earliest in list order.
                var weldingInprogressEnum = res.Where(x => x.Status == WeldingStatus.Created);
                if (weldingInprogressEnum.Any())
                {
                    _weldingInprogress = weldingInprogressEnum.First();
                    Welding = new WeldingItem
                    {
                        UserName = _weldingInprogress.UserId.HasValue ? await GetUserName(_weldingInprogress.UserId.Value) : string.Empty,
                        Satus = _weldingInprogress.Status,
                        CreatedDate = _weldingInprogress.Created,
                    };
                }
            }
        }

        /// <summary>
        /// Relies on OnNavigatingTo having found a welding; without one, _weldingInprogress is null
        /// and nothing is ended.
        /// </summary>
        private async Task ForcedToEndCommandHandler()
        {
            if (_weldingInprogress == null)
                return;
            // The current user is read from the "UserProperty" entry of UiService, and its UserId
            // is recorded with the Ended status before navigating with forceReload set.
            var user = UiService.GetProperty<User>("UserProperty");
            await WeldingService.UpdatdeWeldingStatusAsync(_weldingInprogress.Ref, WeldingStatus.Ended, user.UserId);
            await NavigationService.NavigateAsync<WeldingViewModel>(forceReload: true);
        }

        private Task LaunchMscanCommandHandler()
        {
            // One Status=PROTOCOL pair is sent; the task from TryLaunchApp is returned rather than
            // awaited here.
            var buttonAppParameters = new List<KeyValuePair<string, string>>
            {
                { new KeyValuePair<string, string>("Status", "PROTOCOL") },
            };
            return TryLaunchApp(buttonAppParameters.ToArray());
        }
    }
}
