// Stands in for Xamarin.Essentials DeviceInfo, AppInfo, DeviceDisplay, Battery and Connectivity, read from this machine.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum DeviceType { Unknown, Physical, Virtual }
    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    /// <summary>
    /// Xamarin.Essentials also defines Rotation90, Rotation180 and Rotation270; this stub reports
    /// only Rotation0.
    /// </summary>
    public enum DisplayRotation { Unknown, Rotation0 }
    public enum BatteryState { Unknown, Charging, Discharging, Full, NotCharging }
    /// <summary>
    /// The Xamarin.Essentials enum also has ConstrainedInternet, which this stub never reports.
    /// </summary>
    public enum NetworkAccess { Unknown, None, Local, Internet }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
        public static string Model => Dmi("product_name") ?? RuntimeInformation.OSDescription;
        public static string Manufacturer => Dmi("sys_vendor") ?? "Unknown";
        /// <summary>
        /// Always Physical here, even inside a virtual machine; Xamarin.Essentials reports Virtual
        /// on emulators.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;

        static string Dmi(string name)
        {
            var f = "/sys/class/dmi/id/" + name;
            return File.Exists(f) ? File.ReadAllText(f).Trim() : null;
        }
    }

    /// <summary>Version of the running app's assembly.</summary>
    public static class AppInfo
    {
        static Version V => (Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()).GetName().Version;
        public static string VersionString => V.ToString(3);
        public static string BuildString => V.Revision.ToString();
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    /// <summary>The screen the host's platform gives Xamarin.Forms (Device.Info).</summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var s = Device.Info.PixelScreenSize;
                return new DisplayInfo(s.Width, s.Height, Device.Info.ScalingFactor,
                    s.Width < s.Height ? DisplayOrientation.Portrait : DisplayOrientation.Landscape, DisplayRotation.Rotation0);
            }
        }
    }

    /// <summary>A kiosk on mains power: full.</summary>
    public static class Battery
    {
        public static BatteryState State => BatteryState.Full;
        public static double ChargeLevel => 1.0;
    }

    public static class Connectivity
    {
        /// <summary>True takes the device off every network, as pulling its cable would.</summary>
        public static bool Unplugged { get; set; }

        /// <summary>Internet when a network interface other than loopback is up; Local with only loopback.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                // Unplugged has no counterpart in Xamarin.Essentials Connectivity.
                if (Unplugged) return NetworkAccess.None;
                var nics = NetworkInterface.GetAllNetworkInterfaces();
                if (nics.Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    return NetworkAccess.Internet;
                return nics.Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback) ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }
}
