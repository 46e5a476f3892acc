/*
 * Maps to the same tblUsers table as UserModel but with more columns, including the key, contact
 * details, photo and ids. sqlite-net matches each property to the column of the same name.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A user row as written by enrolment on this device.
    /// </summary>
    [Table("tblUsers")]
    public class UserTable
    {
        /// <summary>
        /// SQLite assigns this on insert, so a user enrolled on this device gets a local id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int user_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string mobile_country_id { get; set; }
        /// <summary>
        /// The raw photo bytes, stored as a BLOB.
        /// </summary>
        public byte[] photo { get; set; }
        public int client_id { get; set; }
        public bool is_active { get; set; }
        public int supplier_id { get; set; }
        public int user_type_id { get; set; }
        public int trade_id { get; set; }
        public int visit_type_id { get; set; }
        public int ext_user_id { get; set; }
        public string temp_user_guid { get; set; }
    }
}
