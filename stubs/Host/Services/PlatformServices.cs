// Stands in for the Android head's platform services: log file, device info, database file, zips, app store, permissions, dynamic alert.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Syrovex.Core;
using Syrovex.CustomModalWindow;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;

namespace Syrovex.Host.Services
{
    /// <summary>
    /// Appends to the current log file (the default one until the device has an id, then the dated one) in the Log
    /// folder of the app data folder; reading, listing and pruning are the app's own.
    /// </summary>
    public class HostLocalLogsService : LocalLogsService
    {
        private static readonly object Sync = new object();
        private readonly string _folder;

        public HostLocalLogsService(string folder)
        {
            _folder = folder;
        }

        public override string GetLogFilesFolderPath()
        {
            Directory.CreateDirectory(_folder);
            return _folder;
        }

        /// <summary>Same entry form as the default log file: a blank line, then "dd/MM/yy @ HH:mm:ss - message".</summary>
        public override void AppendLog(string message)
        {
            try
            {
                string line = "\r\n" + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss") + " - " + message + Environment.NewLine;
                lock (Sync)
                {
                    File.AppendAllText(GetCurrentLogFilePath(), line);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The device's identity and credentials shared with the server stand-in, and the figures of a fixed-orientation
    /// kiosk on Wi-Fi with no cellular modem.
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        public string DeviceUniqueId => "8d3f6a2e-1b47-4c9e-a5d2-7e0c9b4f1a36";
        public string CellPhoneSignal => "0";
        public int WifiSignal => 4;
        public int DatabaseSize => App.DatabasePath != null && File.Exists(App.DatabasePath) ? (int)(new FileInfo(App.DatabasePath).Length / 1024) : 0;
        public string IMEINumber => "SRX350000000001";
        public string UserName => "kiosk-device";
        public string Password => "kiosk-pass-2026";
        public string EncryptionKey => "SyrovexDeviceKey2026";

        // The kiosk's screen does not rotate, and no crash reporter runs on this machine.
        public void AllowRotation(bool rotate) { }
        public void LockOrientation(int rotation) { }
        public void SetDeviceUniqueIdInCrashlytics(string uniqueId) { }

        // Never called by the app: the image is kept as it is.
        public byte[] ResizeImage(byte[] imageData) => imageData;
        // The host's camera stand-in already hands over small photos, so they keep their bytes here.
        public byte[] ResizeImg(byte[] image, float maxWidth, float maxHeight, int quality) => image;
    }

    /// <summary>The database file in the app data folder; a new name after each reset, as the reset count tells.</summary>
    public class SQLDatabaseService : ISQLDatabaseService
    {
        private readonly string _folder;

        public SQLDatabaseService(string folder)
        {
            _folder = folder;
        }

        public string GetDatabasePath()
        {
            Directory.CreateDirectory(_folder);
            return App.DatabasePath = Path.Combine(_folder, "Syrovex" + LocalPropertiesStorage.GetDBResetCount() + ".db3");
        }

        public void DeleteDatabase()
        {
            File.Delete(App.DatabasePath ?? GetDatabasePath());
            App.DatabasePath = null;
            LocalPropertiesStorage.SaveDBResetCountIncrement();
        }
    }

    /// <summary>Zips the database or the log folder into the Zip folder for upload.</summary>
    public class ZipFileService : IZipFileService
    {
        private readonly string _folder;
        private readonly ILocalLogsService _logs;

        public ZipFileService(string folder, ILocalLogsService logs)
        {
            _folder = folder;
            _logs = logs;
        }

        public FileInfoModel GetZipDBFile() => Zip("DB", new[] { App.DatabasePath });

        public FileInfoModel GetZipLogsFile() => Zip("Logs", Directory.GetFiles(_logs.GetLogFilesFolderPath()));

        // The in-memory stream stays with the upload, which AzureUploadFiles does not wait for.
        public void DeleteZipFile(FileInfoModel fileInfoModel) => File.Delete(fileInfoModel.Path);

        public List<FileInfoModel> GetZipFolderFilesInfo() => Directory.Exists(_folder)
            ? new DirectoryInfo(_folder).GetFiles().Select(f => new FileInfoModel { Name = f.Name, Path = f.FullName, Size = f.Length }).ToList()
            : new List<FileInfoModel>();

        public void DeleteZipFolder()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private FileInfoModel Zip(string kind, IEnumerable<string> files)
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, $"{LocalPropertiesStorage.GetDeviceId()}_{kind}_{DateTime.Now:yyyyMMddHHmmss}.zip");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    // The database and the current log are open for writing meanwhile.
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (Stream entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(entry);
                    }
                }
            }
            byte[] bytes = File.ReadAllBytes(path);
            return new FileInfoModel { Name = Path.GetFileName(path), Path = path, Size = bytes.Length, stream = new MemoryStream(bytes) };
        }
    }

    /// <summary>No app store on this machine: no update is ever available.</summary>
    public class UpdateAppService : IUpdateAppService
    {
        public Task UpdateAppVersion() => Task.CompletedTask;
        public Task InstallUpdatedVersion() => Task.CompletedTask;
        public bool UpdateAvailable() => false;
    }

    /// <summary>The kiosk's permissions are granted.</summary>
    public class RequestPermission : IRequestPermission
    {
        public Task<bool> GetCameraPermission() => Task.FromResult(true);
        public void GetPushNotificationPermission() { }
    }

    /// <summary>Shows the app's own modal alerts through the host's alert answering.</summary>
    public class DynamicAlert : IDynamicAlert
    {
        public void Show(string title, string message) => HeadlessPlatform.Alert(title, message, null, null);
        public void Update(string message) => HeadlessPlatform.Alert(null, message, null, null);
        public void Dismiss() { }

        public Task<bool> ShowIconAlert(string title, string message, IconType iconType, bool isFaceRec, int displayTimeSec, string acceptButton, string cancelButton) =>
            Task.FromResult(HeadlessPlatform.Alert(title, message, acceptButton, cancelButton));
    }
}
