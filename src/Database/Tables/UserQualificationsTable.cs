using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A qualification a user holds, with its reference and end date ("yyyy-MM-dd").
    /// </summary>
    [Table("tblUserQualifications")]
    public class UserQualificationsTable
    {
        [PrimaryKey, AutoIncrement]
        public int qualification_id { get; set; }
        public int user_id { get; set; }
        public int qualification_list_id { get; set; }
        public string qualification_refid { get; set; }
        public string qualification_comment { get; set; }
        public string qualification_enddate { get; set; }
        public bool is_archived { get; set; }
    }
}
