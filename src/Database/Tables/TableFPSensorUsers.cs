/*
 * Maps tblFPSensor_Users, where each row stores a user_guid as bytes along with a revision number.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblFPSensor_Users")]
    public class TableFPSensorUsers
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int ID { get; set; }
        public byte[] user_guid { get; set; }
        public int revision_no { get; set; }
    }
}
