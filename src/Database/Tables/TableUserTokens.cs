/*
 * Maps a user token row in tblUserTokens, holding its type, number, binary data, validity dates as
 * text and enrolling device. user_token_id is assigned by SQLite on insert.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// User Token Model for Local DB
    /// </summary>
    [Table("tblUserTokens")]
    public class TableUserTokens
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int user_token_id { get; set; }
        public int user_id { get; set; }
        public int is_active { get; set; }
        public int revision_no { get; set; }
        public int token_type_id { get; set; }
        public byte[] token_data { get; set; }
        public int token_number { get; set; }
        public string valid_from { get; set; }
        public string valid_to { get; set; }
        public int enrolled_device_id { get; set; }
    }
}
