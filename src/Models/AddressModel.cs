/*
 * Country record carrying phone code and flags; CountryFullDetails joins phone_code and
 * country_name for display.
 */
namespace Syrovex.Models
{
    public class AddressModel
    {
        public int client_id { get; set; }
        public int country_id { get; set; }
        public int country_code { get; set; }
        public string country_name { get; set; }
        public string phone_code { get; set; }
        public bool is_active { get; set; }
        public bool is_verification { get; set; }
        public string country_code_alpha2 { get; set; }
        public bool is_default { get; set; }

        /// <summary>
        /// Computed on each read: "+44" and "United Kingdom" give "+44  United Kingdom", with two
        /// spaces, and null parts become empty.
        /// </summary>
        public string CountryFullDetails
        {
            get
            {
                return phone_code + "  " + country_name;
            }
        }
    }
}
