/*
 * A second mapping of tblUserTokens that has no primary key and no token_data, and stores
 * token_number as a string instead of the int used in TableUserTokens.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblUserTokens")]
    public class UserTokensTable
    {
        public int user_id { get; set; }
        public int is_active { get; set; }
        public int revision_no { get; set; }
        public int token_type_id { get; set; }
        public string token_number { get; set; }
        public string valid_to { get; set; }
        public int enrolled_device_id { get; set; }
    }
}
