/*
 * Request body for mobile verification: user GUID, client ID, mobile number, first name and
 * country code, all as strings.
 */
using Prism.Mvvm;
using SQLite;

namespace Syrovex.Models
{
    public class MobileVerificationRequestModel
    {
        public string user_guid { get; set; }
        public string client_id { get; set; }
        public string mobile_number { get; set; }
        
        public string first_name { get; set; }
        
        public string country_code { get; set; }
    }
}
