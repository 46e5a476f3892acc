using Syrovex.Converters;
using Syrovex.Database.Tables;
using Xunit;

namespace Syrovex.Tests
{
    public class SyncLogTests
    {
        // J23: the sync history shows each log row as "start (duration) starter - status".
        [Fact]
        public void SyncLogRowShowsStartDurationStarterAndStatus()
        {
            var row = new DeviceSyncLogTable
            {
                sync_start_time = "2026-12-14 09:00:05",
                sync_stop_time = "2026-12-14 10:02:07",
                sync_start_by = "Manual",
                sync_status = "Success"
            };

            var text = new SyncLogItemStringConverter().Convert(row, typeof(string), null, null);

            Assert.Equal("2026-12-14 09:00:05 (01:02:02) Manual - Success", text);
        }
    }
}
