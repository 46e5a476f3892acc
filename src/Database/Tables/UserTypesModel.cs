using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A user type (department).
    /// </summary>
    [Table("tblUserTypes")]
    public class UserTypesModel
    {
        public string user_type_name { get; set; }
    }
}
