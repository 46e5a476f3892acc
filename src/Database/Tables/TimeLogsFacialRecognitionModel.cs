using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// Face match scores and bypass flags for the sign-in and sign-out of a time log.
    /// </summary>
    [Table("tblTimeLogsFacialRecognition")]
    public class TimeLogsFacialRecognitionModel
    {
        [PrimaryKey]
        public int time_id { get; set; }
        public int login_match { get; set; }
        public bool login_is_threshold_bypassed { get; set; }
        public bool login_is_gps_bypassed { get; set; }
        public bool login_is_offline { get; set; }
        public int logoff_match { get; set; }
        public bool logoff_is_threshold_bypassed { get; set; }
        public bool logoff_is_gps_bypassed { get; set; }
        public bool logoff_is_offline { get; set; }
    }
}
