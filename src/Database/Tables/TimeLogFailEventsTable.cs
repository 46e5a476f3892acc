/*
 * A SQLite-mapped row for tblTimeLogFailEvents. No property has a PrimaryKey or AutoIncrement
 * attribute, so a row is told apart only by its column values.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A reported failed sign-in or sign-out; coordinates are degrees scaled to millionths.
    /// </summary>
    [Table("tblTimeLogFailEvents")]
    public class TimeLogFailEventsTable
    {
        public int user_id { get; set; }
        public int supplier_id { get; set; }
        public int user_type_id { get; set; }
        public int trade_id { get; set; }
        public int visit_type_id { get; set; }
        public int location_id { get; set; }
        public string log_date { get; set; }
        public int device_id { get; set; }
        public bool is_manual_entry { get; set; }
        public int zone_id { get; set; }
        public bool is_login { get; set; }
        public int failed_ident_retry_count { get; set; }
        public int logged_by_user_id { get; set; }
        public int failed_token_type_id { get; set; }
        /// <summary>
        /// The photo is held as raw bytes here, while image_data is a separate text column.
        /// </summary>
        public byte[] image { get; set; }
        public string image_data { get; set; }
        public string note { get; set; }
        public int face_recognition_match_percent { get; set; }
        public string face_recognition_fail_reason { get; set; }
        /// <summary>
        /// Stored in millionths of a degree, so -0.127758 is kept as -127758. The full ±180 range
        /// fits in an int, since 180000000 is below Int32.MaxValue (2147483647).
        /// </summary>
        public int gps_longitude { get; set; }
        public int gps_latitude { get; set; }
    }
}
