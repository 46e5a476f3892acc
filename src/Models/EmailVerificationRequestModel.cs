/*
 * Request body for email verification: user GUID, client ID as a string, email and first name.
 */
using Prism.Mvvm;
using SQLite;

namespace Syrovex.Models
{
    public class EmailVerificationRequestModel
    {
        public string user_guid { get; set; }
        public string client_id { get; set; }
        public string email { get; set; }
        
        public string first_name { get; set; }
    }
}
