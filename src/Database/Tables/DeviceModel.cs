/*
 * Maps a row of tblDevices describing one device: its client, location and zone, software update
 * details, service endpoint settings, and sync frequency and timeout.
 */
using SQLite;
using System;

namespace Syrovex.Database.Tables
{
    [Table("tblDevices")]
    public class DeviceModel
    {
        /// <summary>
        /// This is a primary key without AutoIncrement, so device_id must be set by the caller
        /// before insert.
        /// </summary>
        [PrimaryKey, NotNull]
        public int device_id { get; set; }
        public int client_id { get; set; }
        public string device_unique_id { get; set; }
        public bool is_active { get; set; }
        public int location_id { get; set; }
        public int zone_id { get; set; }
        public string mobile_number { get; set; }
        public string pin { get; set; }
        public string os { get; set; }
        public string config_settings { get; set; }
        public string software_version { get; set; }
        public int sync_freq { get; set; }
        public string software_version_url { get; set; }
        public bool is_update_available { get; set; }
        public int device_model_id { get; set; }
        public string ws_api { get; set; }
        public string ws_subscription_key { get; set; }
        /// <summary>
        /// These two dates are DateTime columns, unlike the string dates used in the other tables.
        /// </summary>
        public DateTime software_check_date { get; set; }
        public DateTime software_installed_date { get; set; }
        public string software_user_api_token { get; set; }
        public string software_app_secret { get; set; }
        public string software_update_group { get; set; }
        public string pin_encrypt { get; set; }
        public string software_version_url_encrypt { get; set; }
        public int syncTimeout { get; set; }
    }
}
