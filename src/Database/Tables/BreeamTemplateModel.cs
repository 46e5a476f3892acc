/*
 * Maps a saved BREEAM travel record for a user and location to tblBREEAMTemplate. mileage and
 * travel_time are nullable, so they can be left empty.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblBREEAMTemplate")]
    public class BreeamTemplateModel
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int id { get; set; }
        public int user_id { get; set; }
        public int location_id { get; set; }
        public int journey_type_id { get; set; }
        public int fuel_type_id { get; set; }
        public int? mileage { get; set; }
        public string postcode { get; set; }
        public string car_reg { get; set; }
        public int? travel_time { get; set; }

        /// <summary>
        /// Copies every column from the given model, id included, so this instance takes on the
        /// source's primary key; a null argument throws NullReferenceException.
        /// </summary>
        public void copyBreeamTemplateModel(BreeamTemplateModel breeamTemplateModel)
        {
            this.id = breeamTemplateModel.id;
            this.user_id = breeamTemplateModel.user_id;
            this.location_id = breeamTemplateModel.location_id;
            this.journey_type_id = breeamTemplateModel.journey_type_id;
            this.fuel_type_id = breeamTemplateModel.fuel_type_id;
            this.mileage = breeamTemplateModel.mileage;
            this.postcode = breeamTemplateModel.postcode;
            this.car_reg = breeamTemplateModel.car_reg;
            this.travel_time = breeamTemplateModel.travel_time;
        }
    }
}
