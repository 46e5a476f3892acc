/*
 * Maps an evacuation type in tblEvacuationTypes, with its name and two boolean options.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblEvacuationTypes")]
    public class EvacuationTypesTable
    {
        public int evac_type_id { get; set; }
        public string evac_type_name { get; set; }
        public bool is_use_signin_users { get; set; }
        public bool is_toolbox { get; set; }
    }
}
