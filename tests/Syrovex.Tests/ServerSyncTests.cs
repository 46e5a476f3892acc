using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Host;
using Syrovex.Host.Services;
using Syrovex.Messages;
using Syrovex.Utils;
using Xunit;

namespace Syrovex.Tests
{
    /// <summary>The app's sync helper against stubs/Server. (First sync and registration, with a wrong code, are in StartUpTests.)</summary>
    public class ServerSyncTests
    {
        // A manual sign in written on the device (time log, its location and photo) is in the server's database after the next sync.
        [Fact]
        public void SignInWrittenOnDeviceReachesServerOnNextSync()
        {
            using var session = AppSession.Synced();
            var db = DatabaseManager.GetInstance();
            var repository = SignInSignOutRepository.GetInstance();
            repository.SetData(db.GetUserById(2).GetAwaiter().GetResult());
            repository.SignInOutPhoto = new byte[] { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3, 4 };
            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.WorkerManualSignIn;
            var written = new Written();
            new SignInOutUtil(written, db, HostPlatformInitializer.Gps, repository).UpdateOnSignInTime().GetAwaiter().GetResult();
            Assert.True(written.Success);

            Assert.Equal(SyncStartState.Started, Sync());
            Assert.True(HeadlessPlatform.WaitFor(() => 1L.Equals(session.ServerScalar(
                "SELECT count(*) FROM tblTimeLogs t JOIN tblTimeLogsGeoLocation g ON g.time_id = t.time_id JOIN tblTimeLogsImages i ON i.time_id = t.time_id " +
                "WHERE t.user_id = 2 AND t.logoff_date IS NULL AND t.is_login_manual_entry = 1 AND g.login_zone_id = 1 AND length(i.login_image) = 8")), TimeSpan.FromSeconds(60)));
        }

        // The server's remote command "upload logs" (6), sent with the sync credentials, puts the zipped log folder in the
        // server's file share and is then cleared on the server.
        [Fact]
        public void RemoteUploadCommandPutsLogsInServerShare()
        {
            using var session = AppSession.Synced();
            session.ServerScalar("UPDATE srv_device_status SET remote_cmd = 6 WHERE device_id = 1");
            Assert.Equal(SyncStartState.ExecutingCmd, Sync());
            Assert.True(HeadlessPlatform.WaitFor(() => 0L.Equals(session.ServerScalar("SELECT remote_cmd FROM srv_device_status WHERE device_id = 1")), TimeSpan.FromSeconds(60)));

            // The upload goes on after the command is reported done (AzureUploadFiles does not wait for it).
            string folder = Path.Combine(session.Folder, "server", "files", "dwp2", "Device_Data", "Live", "1");
            Assert.True(HeadlessPlatform.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder, "1_Logs_*.zip").Any(LogOf)));
        }

        /// <summary>True when the file is a whole zip whose today's log tells of the remote command.</summary>
        static bool LogOf(string zip)
        {
            try
            {
                using var archive = ZipFile.OpenRead(zip);
                using var log = new StreamReader(archive.Entries.Single(e => e.Name == CommonUtil.GetTodayFileName(FileNameEnumeration.LogFile)).Open());
                return log.ReadToEnd().Contains("Remote command: 6");
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>A sync started the way the scheduler does, through the app's DatabaseSyncHelper.</summary>
        static SyncStartState Sync()
        {
            var start = HeadlessPlatform.Run(() => new DatabaseSyncHelper().StartSyncAfterGetCredential("Scheduler sync request"));
            Assert.True(HeadlessPlatform.WaitFor(() => start.IsCompleted));
            return start.Result;
        }

        class Written : ISignInOutCallback
        {
            public bool Success;
            public void OnSuccess() => Success = true;
            public void OnFailure(SignInOutErrorEnum errorEnum, string msg) => Assert.Fail(errorEnum + " " + msg);
        }
    }
}
