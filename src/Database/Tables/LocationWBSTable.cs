/*
 * Maps a WBS entry in tblLocationWBS for a location and zone, with its code, name and type id.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblLocationWBS")]
    public class LocationWBSTable
    {
        public LocationWBSTable()
        {
        }

        public int wbs_id { get; set; }
        public int location_id { get; set; }
        public bool is_active { get; set; }
        public string wbs_code { get; set; }
        public string wbs_name { get; set; }
        public int wbs_type_id { get; set; }
        public int zone_id { get; set; }
        /// <summary>
        /// IsCurrent starts as false on every new instance.
        /// </summary>
        public bool IsCurrent { get; set; } = false;
    }
}
