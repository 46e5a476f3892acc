/*
 * Maps a supplier in tblSuppliers, with its client, active flag and name; supplier_id is assigned
 * on insert.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblSuppliers")]
    public class SupplierTable
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int supplier_id { get; set; }
        public int client_id { get; set; }
        public bool is_active { get; set; }
        public string supplier_name { get; set; }
    }
}
