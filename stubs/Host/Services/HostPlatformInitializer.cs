// Stands in for the Android head's platform initializer: registers the platform services and device stand-ins.
using System.IO;
using Prism;
using Prism.Ioc;
using Syrovex.CustomModalWindow;
using Syrovex.Services;
using Syrovex.Services.Fingerprint;
using Syrovex.Services.Nfc;
using Xamarin.Forms;

namespace Syrovex.Host.Services
{
    /// <summary>
    /// Puts this machine's platform services and devices in the container, and in DependencyService for those the app
    /// fetches from there. The devices of the last app started are kept here for whoever drives the host.
    /// </summary>
    public class HostPlatformInitializer : IPlatformInitializer
    {
        public static FingerprintSensor Fingerprint { get; private set; }
        public static NfcReader Nfc { get; private set; }
        public static Camera Camera { get; private set; }
        public static GeoLocationService Gps { get; private set; }

        private readonly string _appDataFolder;

        /// <summary>appDataFolder: where the database, logs and zips go (default: the Essentials app data folder).</summary>
        public HostPlatformInitializer(string appDataFolder = null)
        {
            _appDataFolder = appDataFolder ?? Xamarin.Essentials.FileSystem.AppDataDirectory;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var logs = new HostLocalLogsService(Path.Combine(_appDataFolder, "Log"));
            var deviceInfo = new DeviceInfoService();
            Fingerprint = new FingerprintSensor();
            Nfc = new NfcReader();
            // The camera of an earlier start in this process stops listening, as it would with that process gone.
            if (Camera != null) MessagingCenter.Unsubscribe<Syrovex.Messages.CameraCaptureInitMessage>(Camera, "InitCamera");
            Camera = new Camera();
            Gps = new GeoLocationService();

            Add<ILocalLogsService>(containerRegistry, logs);
            Add<IDeviceInfoService>(containerRegistry, deviceInfo);
            Add<ISQLDatabaseService>(containerRegistry, new SQLDatabaseService(_appDataFolder));
            Add<IZipFileService>(containerRegistry, new ZipFileService(Path.Combine(_appDataFolder, "Zip"), logs));
            Add<IUpdateAppService>(containerRegistry, new UpdateAppService());
            Add<IGeoLocationService>(containerRegistry, Gps);
            Add<IFingerprintSyncService>(containerRegistry, Fingerprint);
            containerRegistry.RegisterInstance<IFingerprintCaptureService>(Fingerprint);
            containerRegistry.RegisterInstance<IFingerprintIdentifyService>(Fingerprint);
            containerRegistry.RegisterInstance<INfcService>(Nfc);
            containerRegistry.RegisterInstance<ICustomCamera>(Camera);
            containerRegistry.RegisterInstance<IRequestPermission>(new RequestPermission());
            containerRegistry.RegisterInstance<IDynamicAlert>(new DynamicAlert());

            // What the Android head's signal and battery listeners kept up to date: a kiosk on mains and Wi-Fi.
            App.CellPhoneSignalStrength = deviceInfo.CellPhoneSignal;
            App.WifiSignalStrength = deviceInfo.WifiSignal;
            App.BatteryChargedLevel = 100;

            // The reader reads Mifare Classic cards, which the Android head told the app at start.
            Syrovex.Utils.AppSettingsRepository.GetInstance().IsMifareNfcScanAvaliable = true;

            // The sensor is attached when the app starts.
            Fingerprint.Init();
        }

        private static void Add<T>(IContainerRegistry containerRegistry, T service) where T : class
        {
            containerRegistry.RegisterInstance(service);
            DependencyService.RegisterSingleton(service);
        }
    }
}
