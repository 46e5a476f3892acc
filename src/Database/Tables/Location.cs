/*
 * Maps tblLocations. The Column attributes bind these PascalCase properties to the table's
 * snake_case column names, and Is24Hour is stored as an int while IsActive is a bool.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblLocations")]
    public class Location
    {
        [Column("location_id")]
        public int LocationId { get; set; }

        [Column("client_id")]
        public int ClientId { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        [Column("is_24hour")]
        public int Is24Hour { get; set; }

        [Column("job_ref")]
        public string JobRef { get; set; }

        [Column("location_name")]
        public string LocationName { get; set; }
    }
}
