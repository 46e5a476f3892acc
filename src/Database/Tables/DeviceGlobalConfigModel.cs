/*
 * Maps a row of tblDeviceConfig that holds a client's global settings text; no property is marked
 * as primary key, and all ids are nullable.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblDeviceConfig")]
    public class DeviceGlobalConfigModel
    {
        public int? device_config_id { get; set; }
        public int? client_id { get; set; }
        public int? device_model_id { get; set; }
        public string global_config_settings { get; set; }
    }
}
