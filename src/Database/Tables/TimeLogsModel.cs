/*
 * A SQLite-mapped visit row. Its time_id is the key that the facial recognition, geolocation and
 * image tables also use as their own primary key.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// One visit: sign-in and, once signed out, sign-out details. Dates are stored as strings.
    /// </summary>
    [Table("tblTimeLogs")]
    public class TimeLogsModel
    {
        /// <summary>
        /// Leave this at 0 before Insert; sqlite-net writes the new id back into the property.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int time_id { get; set; }
        public int location_id { get; set; }
        public int supplier_id { get; set; }
        public int user_id { get; set; }
        public int user_type_id { get; set; }
        public int trade_id { get; set; }
        public int visit_type_id { get; set; }
        /// <summary>
        /// Sign-in and sign-out each have their own device column, so a visit can be opened on one
        /// device and closed on another.
        /// </summary>
        public int login_device_id { get; set; }
        public string login_date { get; set; }
        public bool is_login_manual_entry { get; set; }
        public bool is_failed_identification { get; set; }
        public int location_wbs_id { get; set; }
        public string logoff_date { get; set; }
        public int logoff_device_id { get; set; }
        public bool is_logoff_manual_entry { get; set; }
    }
}
