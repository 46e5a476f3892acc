using System;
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
    }
}
