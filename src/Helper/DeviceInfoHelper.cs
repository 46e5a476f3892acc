/*
 * Gives the rest of the app one shared place to read device, display, battery, network and app
 * information, mostly by wrapping Xamarin.Essentials and the platform IDeviceInfoService obtained
 * from the DependencyService. The single instance is created on the first read of GetInstance and
 * reused afterwards, and the private constructor keeps other code from creating more. Most members
 * read the platform value on every access, while the unique device id is kept in secure storage
 * after the first read.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Battery;

namespace Syrovex.Helper
{
    public class DeviceInfoHelper
    {
        private static DeviceInfoHelper deviceInfoService;
        public static DeviceInfoHelper GetInstance {
            get {
                if(deviceInfoService == null) {
                    deviceInfoService = new DeviceInfoHelper();
                }
                return deviceInfoService;
            }
        }

        private DeviceInfoHelper() { }

        /// <summary>
        /// Only full internet access counts; any other NetworkAccess value, such as local-only or
        /// constrained, returns false and is written to the local log.
        /// </summary>
        public bool IsDeviceConnected {
            get {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                    return true;
                } else {
                    //logging
                    LocalPropertiesStorage.WriteInLocalLog("Connectivity.NetworkAccess = " + Connectivity.NetworkAccess.ToString());
                    return false;
                }
            }

        }

        /// <summary>
        /// Encrypts the id from GetUniqueDeviceId, so it inherits that method's storage behavior.
        /// </summary>
        public async Task<string> GetEncryptedUniqueDeviceId() {
            string id = await GetUniqueDeviceId();
            string encrptedId = AESCrypt.Encrypt(id);
            return encrptedId;
        }

        /// <summary>
        /// Secure storage is read first. A null or empty value is replaced with the platform id and
        /// saved, so later calls return the stored value even if the platform id changes.
        /// </summary>
        public async Task<string> GetUniqueDeviceId() {
            string uniqueId = await LocalPropertiesStorage.GetUniqueIdSecure();
            if (string.IsNullOrEmpty(uniqueId)) {
                uniqueId = this.UniqueDeviceId;
                await LocalPropertiesStorage.SaveUniqueIdSecure(uniqueId);
            }
            return uniqueId;
        }

        private string UniqueDeviceId => DependencyService.Get<IDeviceInfoService>().DeviceUniqueId;

        #region App Info
        public string AppVersionNo => AppInfo.VersionString;

        public string AppBuildNo => AppInfo.BuildString;
        #endregion

        #region Display Info
        /// <summary>
        /// Dividing pixels by density gives device-independent units; for example, 1920 pixels at
        /// density 3 gives 640.
        /// </summary>
        public double DisplayScreenHeight => DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
        public double DisplayScreenWidth => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        public double DisplayScaleFactor => DeviceDisplay.MainDisplayInfo.Density;
        #endregion

        public DisplayOrientation DeviceOrientation => DeviceDisplay.MainDisplayInfo.Orientation;

        public DisplayRotation DeviceRotation => DeviceDisplay.MainDisplayInfo.Rotation;

        #region Device Info
        public string DeviceName => DeviceInfo.Name;

        public string DeviceSystemVersion => DeviceInfo.VersionString;

        public Version DeviceOSVersion => DeviceInfo.Version;

        public string DeviceModel => DeviceInfo.Model;

        public string DeviceManufacturer => DeviceInfo.Manufacturer;

        public DeviceType DeviceTypeValue => DeviceInfo.DeviceType;
        #endregion

        #region Battery Info
        /// <summary>
        /// Any state not listed here, such as not present, maps to "Unknown".
        /// </summary>
        public string BatteryStatus {
            get {
                BatteryState state = State;
                switch (state) {
                    case BatteryState.Charging:
                        return "Charging";
                    case BatteryState.Full:
                        return "Full";
                    case BatteryState.Discharging:
                        return "Discharging";
                    case BatteryState.NotCharging:
                        return "Not Charging";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// ChargeLevel runs from 0 to 1; scaling by 100 and casting truncates, so 0.567 becomes 56.
        /// </summary>
        public int BatteryLevel => (int)(ChargeLevel * 100);

        #endregion

        public string IMEINumber => DependencyService.Get<IDeviceInfoService>().IMEINumber;

        public string Processor => "";

        public string CellPhoneSignal => DependencyService.Get<IDeviceInfoService>().CellPhoneSignal;

        public int WifiSignal => DependencyService.Get<IDeviceInfoService>().WifiSignal;

        public int DatabaseSize => DependencyService.Get<IDeviceInfoService>().DatabaseSize;

        public void AllowRotation(bool rotate) => DependencyService.Get<IDeviceInfoService>().AllowRotation(rotate);

        public string UserName => DependencyService.Get<IDeviceInfoService>().UserName;

        public string Password => DependencyService.Get<IDeviceInfoService>().Password;

        public string EncrpytionKey => DependencyService.Get<IDeviceInfoService>().EncryptionKey;

        /// <summary>
        /// Four fields, each followed by a semicolon. Because Processor is empty, the second field
        /// is always blank, which gives manufacturer;;version;imei;.
        /// </summary>
        public string Reg_device_id => DeviceManufacturer + ";" + Processor + ";" + DeviceSystemVersion + ";" + IMEINumber + ";";

        public bool IsIdemiaDevice => IsIdemiaManufacturer();

        /// <summary>
        /// Compares the lowercased manufacturer against two fixed names, so letter case in the
        /// reported manufacturer does not matter.
        /// </summary>
        private bool IsIdemiaManufacturer() {
            switch (DeviceManufacturer.ToLower()) {
                case "idemia identity & security france":
                case "safran identity & security":
                return true;
                default: return false;
            }
        }
    }
}
