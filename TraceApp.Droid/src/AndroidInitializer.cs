using InterApp.DI;
using ObdaRa.InterApp.Interface;
using TorviTra;
using TorviTra.Interfaces;
using TraceApp.DAL;
using TraceApp.Droid.AndroidPermissions;
using TraceApp.Droid.Services;
using TraceApp.Services;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.Droid
{
    /// <summary>
    /// Registers the Android services of TraceApp.Droid and TorviTra.Android in the App's container.
    /// IUriHandler stays App's UriHandlerXamarin, which opens links through the launcher:
    /// TorviTra.Android's UriHandlerAndroid reads a whole link as a package id, so it can open neither
    /// store nor app links.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void Initialize(IContainer container)
        {
            container.RegisterSingleton<IFileHelper, FileHelper>();
            container.RegisterSingleton<INetworkService, NetworkService>();
            container.RegisterSingleton<IMessageService, MessageService>();
            container.RegisterSingleton<IDeviceIdentifierService, DeviceIdentifierService>();
            container.RegisterSingleton<IAppLinkService, AppLinkService>();
            container.RegisterSingleton<IAudioService, AudioService>();
            container.RegisterSingleton<IBluetoothLeicaService, BluetoothLeica>();
            container.RegisterSingleton<ILatestVersionService, LatestVersionService>();
            container.RegisterSingleton<ILocationService, LocationService>();
            container.RegisterSingleton<IWakeDeviceService, WakeDeviceService>();
            container.RegisterSingleton<IAppLauncher, AppLauncher>();
            container.RegisterSingleton<IBluetoothPermission, BluetoothPermission>();
            container.RegisterSingleton<IABDAppLinkService, ABDAppLinkService>();
            container.RegisterSingleton<ILocalize, Localize>();
            container.RegisterSingleton<INativeBrowser, NativeBrowser>();
            container.RegisterSingleton<IKeyboardService>(new KeyboardService(Android.App.Application.Context));
            container.RegisterSingleton<IScreenPaddingService, ScreenPaddingService>();
            container.RegisterSingleton<IIncomingUriParserSpecific, IncomingUriParserSpecific>();
            container.RegisterSingleton<IInterApp, InterAppAndroid>();
        }
    }
}
