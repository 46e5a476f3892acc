using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// The user fields used to find a newly added tblUsers row again.
    /// </summary>
    [Table("tblUsers")]
    public class UserModel
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string mobile { get; set; }
        public int supplier_id { get; set; }
        public int user_type_id { get; set; }
        public int trade_id { get; set; }
        public int visit_type_id { get; set; }
    }
}
