/*
 * Maps a journey type in tblJourneyType, with a name, passenger value, sort position and a flag
 * for whether a fuel type applies.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblJourneyType")]
    public class JourneyTypeModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public int passenger { get; set; }
        public int sort { get; set; }
        public bool use_fuel_type { get; set; }
    }
}
