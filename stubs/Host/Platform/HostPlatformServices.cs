// Part of the host's headless Xamarin.Forms platform (stands in for the Android platform services): Device.PlatformServices,
// Device.Info, the system resources, the Application.Properties store and the isolated storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syrovex.Host
{
    public class HostPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static HostDispatcher D => HeadlessPlatform.Dispatcher;

        public bool IsInvokeRequired => !D.IsUiThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is fixed at Light in this stub, unlike Xamarin.Forms on Android, which reports
        /// whether the system is in light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => D.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            D.PostAfter(interval, () => { if (callback()) StartTimer(interval, callback); });

        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>The Android sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            NamedSize.Header => 96,
            NamedSize.Caption => 12,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new HostIsolatedStorage();
        /// <summary>
        /// This stub only prints the URI, unlike Android, which starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => HeadlessPlatform.Print("open " + uri);
        public void QuitApplication() => HeadlessPlatform.QuitApplication();

        /// <summary>No native views draw here, so none has a size of its own.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>Animation frames every 16 ms on the UI thread while enabled.</summary>
        class HostTicker : Ticker
        {
            int generation;

            protected override void EnableTimer() => Tick(++generation);
            protected override void DisableTimer() => generation++;

            void Tick(int g) => D.PostAfter(TimeSpan.FromMilliseconds(16), () =>
            {
                if (g != generation) return;
                SendSignals();
                Tick(g);
            });
        }
    }

    /// <summary>A 10-inch landscape tablet screen.</summary>
    public class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes and the scaling factor are fixed in this stub, whereas Android's device info
        /// reads them from the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1920, 1200);
        public override Size ScaledScreenSize => new Size(1280, 800);
        public override double ScalingFactor => 1.5;
    }

    public class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub returns an empty dictionary, unlike the Android provider, which fills it with
        /// the Device.Styles entries such as the body and title styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in properties.xml in the app data folder.</summary>
    public class PropertiesStore : IDeserializer
    {
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        static string FilePath => Path.Combine(HeadlessPlatform.DataDir, "properties.xml");

        public Dictionary<string, object> Load()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, object>();
            using (var f = File.OpenRead(FilePath)) return (Dictionary<string, object>)serializer.ReadObject(f);
        }

        public void Save(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(HeadlessPlatform.DataDir);
            using (var f = File.Create(FilePath)) serializer.WriteObject(f, new Dictionary<string, object>(properties));
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(Load());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Save(properties);
            return Task.CompletedTask;
        }
    }

    /// <summary>The application's isolated storage: the IsolatedStorage folder in the app data folder.</summary>
    class HostIsolatedStorage : IIsolatedStorageFile
    {
        static string P(string path) => Path.Combine(HeadlessPlatform.DataDir, "IsolatedStorage", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(P(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(P(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }
}
