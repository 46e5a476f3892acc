using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Syrovex.Host;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;
using Xunit;

namespace Syrovex.Tests
{
    /// <summary>The host's platform services as the app uses them.</summary>
    public class PlatformTests
    {
        // A line the app logs is read back by the app's own reading of the current log file.
        [Fact]
        public void LoggedLineIsReadBackFromCurrentLogFile()
        {
            using var session = AppSession.Synced();
            string line = "platform test " + Guid.NewGuid();
            LocalPropertiesStorage.WriteInLocalLog(line);
            var read = HeadlessPlatform.Run(() => DependencyService.Get<ILocalLogsService>().ReadCurrentLogFile());
            Assert.True(HeadlessPlatform.WaitFor(() => read.IsCompleted));
            Assert.Contains(read.Result, l => l.EndsWith(" - " + line) && l.StartsWith(DateTime.Now.ToString("dd/MM/yy @ ")));
        }

        // The database zipped for upload unzips to a database that opens and holds the synced rows.
        [Fact]
        public void ZippedDatabaseOpens()
        {
            using var session = AppSession.Synced();
            var zipService = DependencyService.Get<IZipFileService>();
            var zip = zipService.GetZipDBFile();
            string dbFile = Path.Combine(session.Folder, "unzipped.db3");
            using (var archive = new ZipArchive(zip.stream))
                archive.GetEntry(Path.GetFileName(App.DatabasePath)).ExtractToFile(dbFile);
            zipService.DeleteZipFile(zip);
            Assert.False(File.Exists(zip.Path));

            using var db = new SqliteConnection("Data Source=" + dbFile);
            db.Open();
            var cmd = db.CreateCommand();
            cmd.CommandText = "SELECT first_name FROM tblUsers WHERE user_id = 1";
            Assert.Equal("Alice", cmd.ExecuteScalar());
        }
    }
}
