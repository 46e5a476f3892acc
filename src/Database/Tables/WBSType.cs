using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A work-breakdown category, mapped to snake_case column names through Column attributes.
    /// </summary>
    [Table("tblWBSTypes")]
    public class WBSType
    {
        [Column("wbs_type_id")]
        public int WbsTypeId { get; set; }
        [Column("client_id")]
        public int ClientId { get; set; }
        [Column("is_active")]
        public bool IsActive { get; set; }
        [Column("wbs_name")]
        public string WbsName { get; set; }
    }
}
