/*
 * Starts a butt fusion weld for the scanned item, but only when the page is first opened. It
 * serializes a butt fusion file from the user's butt certificate number and the job number, then
 * shares it under a name built from the scan id. Next it stores an `IN_PROGRESS` welding record
 * and moves to the in-progress page. After that it launches the external app, pointing it at the
 * shared file. The record is added before navigating because the in-progress page looks up that
 * `IN_PROGRESS` record when it is opened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;



namespace TraceApp.ViewModels
{
  public class WeldingButtFusionViewModel : ViewModelWelding
  {
    /// <summary>
    /// Services injected beyond those handled by `ViewModelWelding`; protected so derived view
    /// models can use them.
    /// </summary>
    protected readonly IWeldinAirSerializer _weldinAirSerializer;
    protected readonly IGenericDataService _genericDataService;
    protected readonly ILinkedProductService _linkedProductService;
    protected readonly IGeoLocationService _geoLocationService;
    protected readonly IDeviceIdentifierService _deviceIdentifierService;
    private Command _goToScanFusionBarcodeCommand;

    public Command GoToScanFusionBarcodeCommand
    {
      get
      {
        return this._goToScanFusionBarcodeCommand;
      }
      private set
      {
        if (object.Equals(this._goToScanFusionBarcodeCommand, value))
          return;
        this._goToScanFusionBarcodeCommand = value;
        this.OnPropertyChanged("GoToScanFusionBarcodeCommand");
      }
    }

    public WeldingButtFusionViewModel(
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
      IWeldinAirSerializer weldinAirSerializer,
      IGenericDataService genericDataService,
      ILinkedProductService linkedProductService,
      IPicturesService picturesService,
      IProductImageService productImageService,
      IGeoLocationService geoLocationService,
      IAppLinkService appLinkService,
      IDeviceIdentifierService deviceIdentifierService)
      : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
    {
        // Each injected service is checked here, so a missing one fails at construction rather
        // than mid-launch.
        this._weldinAirSerializer = weldinAirSerializer ?? throw new ArgumentNullException("weldinAirSerializer");
        this._genericDataService = genericDataService ?? throw new ArgumentNullException("genericDataService");
        this._linkedProductService = linkedProductService ?? throw new ArgumentNullException("linkedProductService");
        this._geoLocationService = geoLocationService ?? throw new ArgumentNullException("geoLocationService");
        this._geoLocationService = geoLocationService ?? throw new ArgumentNullException("geoLocationService");
        this._deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException("deviceIdentifierService");
    }

    public override async Task OnNavigatingTo(NavigationParameters parameters)
    {
      await base.OnNavigatingTo(parameters);
      // Any mode other than `New`, or null parameters, skips the launch, so coming back to this
      // page does not create a second weld.
      if (parameters?.NavigationMode != NavigationMode.New)
        return;
      await this.LaunchCommandHandler();
    }

    /// <summary>
    /// Goes back one page on the navigation stack.
    /// </summary>
    private Task CancelCommandHandler()
    {
      return this.NavigationService.GoBackAsync(null, null, true, 1);
    }

    private async Task LaunchCommandHandler()
    {
        // Storage access is requested only when the current status is not `Granted`.
        if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
            await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
        // One UTC timestamp serves as both the stored creation date and the start of `welderRef`,
        // so the two match.
        DateTime createdDate = DateTime.UtcNow;
        // For a scan id of 42 the shared file is named "42Bf_1.xml".
        string filename = this.ScanProperty.Id + "Bf_1.xml";
        User returnedUser = this.UiService.GetProperty<User>("UserProperty");
        // The session user only supplies the id; the full user is reloaded through `UserService`.
        User senderUser = await this.UserService.GetUserAsync(returnedUser.UserId);

        string deviceId = _deviceIdentifierService.GetDeviceId();

        string jobnumber = await this._genericDataService.GetGenericDataAsync(this.ScanProperty.Id, GenericType.JOB_NUMBER);
        IEnumerable<Certificate> items = await this._userService.GetCurrentCertificatesAsync(senderUser.UserId);
        // "0" is the certificate id sent when the user has no current certificate of type "butt";
        // otherwise the first such certificate wins.
        string certificateId = "0";
        foreach (Certificate certificate in items)
        {
            if (certificate.Type == "butt")
            {
                certificateId = certificate.Number;
                break;
            }
        }
        string fileContent = this._weldinAirSerializer.SerializeButtFusion(certificateId, jobnumber);

        // The "yyyyMMddHHmmssfff" format gives 17 digits down to milliseconds, followed by "_" and
        // the device id.
        string welderRef = createdDate.ToString("yyyyMMddHHmmssfff") + "_" + deviceId;

        // The file is shared before the record is stored; if sharing throws, no welding record is
        // added.
        await this._appLinkService.ShareFileAsync(filename, fileContent);
      // The same file content that was shared is stored with the record, along with the
      // certificate id chosen above.
      await this.WeldingService.AddWeldingAsync(this.ScanProperty.Id, welderRef, senderUser.UserId, certificateId, WeldingStatus.IN_PROGRESS, fileContent, createdDate, senderUser.UserId, deviceId);
      // The in-progress page finds the record just added and removes this page from the back
      // stack.
      await this.NavigationService.NavigateAsync<WeldingButtFusionInProgressViewModel>(null, null, true);

        // "File" carries the same file name passed to `ShareFileAsync`.
        List<KeyValuePair<string, string>> extras = new List<KeyValuePair<string, string>>(2)
    {
        new KeyValuePair<string, string>("Status", "WELDINGCNC"),
        new KeyValuePair<string, string>("File", filename)
    };
      // The external app is launched only after navigation to the in-progress page has been
      // awaited.
      await this.TryLaunchApp(extras.ToArray());
    }

    /// <summary>
    /// Opens the fusion barcode scanning page.
    /// </summary>
    private Task GoToScanFusionBarcodeCommandHandler()
    {
      return this.NavigationService.NavigateAsync<ScanFusionBarcodeViewModel>(null, null, true);
    }
  }
}
