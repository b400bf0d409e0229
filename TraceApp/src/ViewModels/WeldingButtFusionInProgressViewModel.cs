/*
 * Shows the butt fusion weld that is still running for the scanned item and lets the user force it
 * to end or reopen the external app. On navigation it loads the welding records for
 * `ScanProperty.Id`, keeps the single one with `IN_PROGRESS` status, and turns it into the
 * displayed `WeldingItem`. That record is kept in `_weldingInprogress` and is what
 * `ForcedToEndCommandHandler` later ends. The page is shown only after `OnNavigatingTo` has run,
 * so the record lookup always comes before either command can use it.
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
    public class WeldingButtFusionInProgressViewModel : ViewModelWelding
    {
        /// <summary>
        /// Display model built from `_weldingInprogress`; it stays null when no in-progress record
        /// exists.
        /// </summary>
        private WeldingItem _welding;
        /// <summary>
        /// Record found during navigation; the force-end command updates this record by its `Ref`.
        /// </summary>
        private Connection _weldingInprogress;
        private Command _forcedToEndCommand;
        private Command _launchMscanCommand;

        public WeldingItem Welding
        {
            get
            {
                return this._welding;
            }
            set
            {
                if (object.Equals(this._welding, value))
                    return;
                this._welding = value;
                this.OnPropertyChanged("Welding");
            }
        }

        public Command ForcedToEndCommand
        {
            get
            {
                return this._forcedToEndCommand;
            }
            private set
            {
                if (object.Equals(this._forcedToEndCommand, value))
                    return;
                this._forcedToEndCommand = value;
                this.OnPropertyChanged("ForcedToEndCommand");
            }
        }

        public Command LaunchMscanCommand
        {
            get
            {
                return this._launchMscanCommand;
            }
            private set
            {
                if (object.Equals(this._launchMscanCommand, value))
                    return;
                this._launchMscanCommand = value;
                this.OnPropertyChanged("LaunchMscanCommand");
            }
        }

        public WeldingButtFusionInProgressViewModel(
          IUiService uiService,
          INavigationService navigationService,
          ILoggerService loggerService,
          IWeldingService weldingService,
          IProductService productService,
          ICommonService commonService,
          ISettingService settingService,
          IScanService scanService,
          IDecoderFactory decoderFactory,
          IUserService userService,
          IAppLinkService appLinkService,
          IPicturesService picturesService,
          IProductImageService productImageService)
          : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
        {
            // `Command` receives these lambdas as `Action` delegates, so `Execute` returns before
            // the awaited handler work finishes.
            this.ForcedToEndCommand = new Command((Action)(async () => await this.ForcedToEndCommandHandler()));
            this.LaunchMscanCommand = new Command((Action)(async () => await this.LaunchMscanCommandHandler()));
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Drops the butt fusion launch page from the back stack, so going back from here skips
            // it.
            this.NavigationService.RemoveViewModelHistory<WeldingButtFusionViewModel>();
            // `SingleOrDefault` gives null when no record is `IN_PROGRESS` and throws if more than
            // one is.
            this._weldingInprogress = (await this.WeldingService.GetWeldindListAsync(this.ScanProperty.Id))
                .SingleOrDefault(x => x.Status == WeldingStatus.IN_PROGRESS);
            // With no in-progress record, `Welding` keeps its previous value and the force-end
            // command does nothing.
            if (this._weldingInprogress == null)
                return;
            WeldingItem weldingItem = new WeldingItem();
            string userName;
            // `UserId` is nullable; a record without one shows an empty user name.
            if (this._weldingInprogress.UserId.HasValue)
            {
                userName = await this.GetUserName(this._weldingInprogress.UserId.Value);
            }
            else
            {
                userName = string.Empty;
            }

            weldingItem.UserName = userName;
            // `Satus` is the property's own spelling on `WeldingItem`.
            weldingItem.Satus = this._weldingInprogress.Status;
            weldingItem.CreatedDate = this._weldingInprogress.Created;
            // Assigning through the property raises `PropertyChanged` for "Welding" once the item
            // is fully filled.
            this.Welding = weldingItem;
        }

        /// <summary>
        /// Ends the in-progress weld as the current user and returns to the welding list;
        /// without one found on navigation, nothing is ended.
        /// </summary>
        private async Task ForcedToEndCommandHandler()
        {
            if (this._weldingInprogress == null)
                return;
            // The ending is recorded under the user stored in the "UserProperty" UI property, not
            // the user who started the weld.
            User user = this.UiService.GetProperty<User>("UserProperty");
            await this.WeldingService.UpdatdeWeldingStatusAsync(this._weldingInprogress.Ref, WeldingStatus.ENDED, user.UserId);
            await this.NavigationService.NavigateAsync<WeldingViewModel>(null, null, true);
        }

        /// <summary>
        /// Reopens the external app with one extra, Status=`PROTOCOLCNC`, passed as an array of
        /// key/value pairs to the base `TryLaunchApp`.
        /// </summary>
        private Task LaunchMscanCommandHandler()
        {
            return this.TryLaunchApp(new List<KeyValuePair<string, string>>(1)
      {
        new KeyValuePair<string, string>("Status", "PROTOCOLCNC")
      }.ToArray());
        }
    }
}
