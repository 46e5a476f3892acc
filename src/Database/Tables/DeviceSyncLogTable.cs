/*
 * Maps one sync run in tblDeviceSyncLogs, storing times, status and running time as text;
 * SyncLogsTableManager reads and writes it.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblDeviceSyncLogs")]
    public class DeviceSyncLogTable
    {
        /// <summary>
        /// AutoIncrement log_id follows insertion order, and SyncLogsTableManager sorts on it to
        /// find the newest rows.
        /// </summary>
        [PrimaryKey, AutoIncrement, NotNull]
        public int log_id { get; set; }
        public string sync_start_time { get; set; }
        public string sync_stop_time { get; set; }
        public string sync_start_by { get; set; }
        public string sync_status { get; set; }
        public string sync_log { get; set; }
        public string sync_running_time { get; set; }
    }
}
