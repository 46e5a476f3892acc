/*
 * Maps a fuel type in tblFuelTypes, with a name and sort position.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblFuelTypes")]
    public class FuelTypesModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public int sort { get; set; }
    }
}
