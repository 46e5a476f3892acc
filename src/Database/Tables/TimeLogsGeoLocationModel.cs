using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// Where a time log was signed in and out; coordinates are degrees scaled to millionths.
    /// </summary>
    [Table("tblTimeLogsGeoLocation")]
    public class TimeLogsGeoLocationModel
    {
        [PrimaryKey]
        public int time_id { get; set; }
        public long login_gps_longitude { get; set; }
        public long login_gps_latitude { get; set; }
        public int login_zone_id { get; set; }
        public long logoff_gps_longitude { get; set; }
        public long logoff_gps_latitude { get; set; }
        public int logoff_zone_id { get; set; }
        public int wbs_type_id { get; set; }
    }
}
