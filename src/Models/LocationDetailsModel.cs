/*
 * Location and zone details for a client; use_BREEAM and is_allow_email_mobile_verification are
 * ints rather than bools.
 */
namespace Syrovex.Models
{
    public class LocationDetailsModel
    {
        public int client_id { get; set; }
        public int location_id { get; set; }
        public string location_name { get; set; }
        public int zone_id { get; set; }
        public string zone_name { get; set; }
        public int auto_signout_hours { get; set; }
        public string hs_text { get; set; }
        public int use_BREEAM { get; set; }
        public int is_allow_email_mobile_verification { get; set; }

    }
}
