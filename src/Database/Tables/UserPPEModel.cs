using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A PPE item a user chose for a site.
    /// </summary>
    [Table("tblUserPPE")]
    public class UserPPEModel
    {
        public int user_id { get; set; }
        public int location_id { get; set; }
        public int ppe_id { get; set; }
    }
}
