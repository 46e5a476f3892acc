/*
 * Maps one evacuation record in tblEvacuation: its type, device, location, user, date as text and
 * signature as bytes. No primary key is marked.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblEvacuation")]
    public class EvacuationTable
    {
        public int evac_id { get; set; }
        public int evac_type_id { get; set; }
        public int device_id { get; set; }
        public int location_id { get; set; }
        public string evac_date { get; set; }
        public byte[] evac_signature { get; set; }
        public int user_id { get; set; }
    }
}
