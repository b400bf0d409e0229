/*
 * Shows a manual weld whose record is in `PROTOCOLED` status and lets the user record its outcome
 * as success, failed or invalid. On first navigation it loads the single `PROTOCOLED` record for
 * `ScanProperty.Id` and builds the displayed `WeldingItem` from it. The three commands all go
 * through `WeldingCommandExecuted`, which sets the chosen status on that record by its `Ref` and
 * then returns to the welding list. Failures during that update are written to the console instead
 * of propagating.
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
  public class WeldingManualInProgessViewModel : ViewModelWelding
  {
    /// <summary>
    /// Display model; stays null when no `PROTOCOLED` record is found.
    /// </summary>
    private WeldingItem _welding;
    /// <summary>
    /// Record loaded on navigation; every outcome command updates this record.
    /// </summary>
    private Connection _weldingInprogress;
    private Command _invalidCommand;
    private Command _failedCommand;
    private Command _successCommand;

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
        this.OnPropertyChanged(nameof (Welding));
      }
    }

    public Command InvalidCommand
    {
      get
      {
        return this._invalidCommand;
      }
      private set
      {
        if (object.Equals(this._invalidCommand, value))
          return;
        this._invalidCommand = value;
        this.OnPropertyChanged(nameof (InvalidCommand));
      }
    }

    public Command FailedCommand
    {
      get
      {
        return this._failedCommand;
      }
      private set
      {
        if (object.Equals(this._failedCommand, value))
          return;
        this._failedCommand = value;
        this.OnPropertyChanged(nameof (FailedCommand));
      }
    }

    public Command SuccessCommand
    {
      get
      {
        return this._successCommand;
      }
      private set
      {
        if (object.Equals(this._successCommand, value))
          return;
        this._successCommand = value;
        this.OnPropertyChanged(nameof (SuccessCommand));
      }
    }

    public WeldingManualInProgessViewModel(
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
      IWeldinAirSerializer weldinAirSerializer,
      IGenericDataService genericDataService,
      ILinkedProductService linkedProductService,
      IPicturesService picturesService,
      IProductImageService productImageService,
      IGeoLocationService geoLocationService)
      : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
    {
      // Each command maps to one `WeldingStatus`; `Execute` returns before the awaited handler
      // finishes.
      this.InvalidCommand = new Command((Action) (async () => await this.InvalidCommandHandler()));
      this.FailedCommand = new Command((Action) (async () => await this.FailedCommandHandler()));
      this.SuccessCommand = new Command((Action) (async () => await this.SuccessCommandHandler()));
    }

    private async Task SuccessCommandHandler()
    {
      await this.WeldingCommandExecuted(TraceApp.Model.WeldingStatus.SUCCESS);
    }

    private async Task FailedCommandHandler()
    {
      await this.WeldingCommandExecuted(TraceApp.Model.WeldingStatus.FAILED);
    }

    private async Task InvalidCommandHandler()
    {
      await this.WeldingCommandExecuted(TraceApp.Model.WeldingStatus.INVALID);
    }

    /// <summary>
    /// Shared by the three handlers; `status` is written as the record's new status.
    /// </summary>
    private async Task WeldingCommandExecuted(TraceApp.Model.WeldingStatus status)
    {
      try
      {
        // The outcome is recorded against the user in the "UserProperty" UI property.
        User returnedUser = this.UiService.GetProperty<User>("UserProperty");
        Connection connection = this._weldingInprogress;
        // Without a loaded record the command does nothing and the page stays open.
        if (connection == null)
          return;
        await this.WeldingService.UpdatdeWeldingStatusAsync(connection.Ref, status, returnedUser.UserId);
        // Navigation happens only after the status update completes; if the update throws, the
        // catch below keeps the user on this page.
        await this.NavigationService.NavigateAsync<WeldingViewModel>(null, null, true);
      }
      catch (Exception ex)
      {
        // Any exception from the update or navigation ends here, so it never reaches the `Command`
        // that started the handler.
        Console.WriteLine(ex);
      }
    }

    public override async Task OnNavigatingTo(NavigationParameters parameters)
    {
      await base.OnNavigatingTo(parameters);
      // Only a `New` navigation reloads the record; returning to the page keeps the record and
      // `Welding` already loaded.
      if (parameters.NavigationMode != NavigationMode.New)
        return;
      // Unlike the butt fusion in-progress page, this looks for `PROTOCOLED`; `SingleOrDefault`
      // gives null for none and throws for several.
      this._weldingInprogress = (await this.WeldingService.GetWeldindListAsync(this.ScanProperty.Id))
        .SingleOrDefault(x => x.Status == TraceApp.Model.WeldingStatus.PROTOCOLED);
      // With no `PROTOCOLED` record, `Welding` is left unchanged.
      if (this._weldingInprogress == null)
        return;
      WeldingItem weldingItem = new WeldingItem();
      string userName;
      if (this._weldingInprogress.UserId.HasValue)
      {
        // The await resumes on the captured context, so the following assignments and the
        // Welding change notification stay on the UI thread.
        userName = await this.GetUserName(this._weldingInprogress.UserId.Value);
      }
      else
      {
        // A record without a `UserId` shows an empty user name.
        userName = string.Empty;
      }

      weldingItem.UserName = userName;
      // `Satus` is the property's own spelling on `WeldingItem`.
      weldingItem.Satus = this._weldingInprogress.Status;
      weldingItem.CreatedDate = this._weldingInprogress.Created;
      // `Welding` is assigned only after all fields are set, so the view sees a complete item in
      // one change notification.
      this.Welding = weldingItem;
    }
  }
}
