/*
 * Projects request: device unique ID, email and an encryption flag.
 */
namespace Syrovex.Models
{
    public class GetProjectsModel
    {
        public bool is_encrypted { get; set; }
        public string device_unique_id { get; set; }
        public string email { get; set; }
    }
}
