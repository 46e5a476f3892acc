using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// Sign-in and sign-out photos of a time log, keyed by its time_id.
    /// </summary>
    [Table("tblTimeLogsImages")]
    public class TimeLogsImagesModel
    {
        [PrimaryKey]
        public int time_id { get; set; }
        public byte[] login_image { get; set; }
        public byte[] logoff_image { get; set; }
    }
}
