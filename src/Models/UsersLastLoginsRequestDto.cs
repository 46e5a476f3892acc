/*
 * Request object with a single field, a device's unique id string.
 */
namespace Syrovex.Models
{
    public class UsersLastLoginsRequestDto
    {
        public string unique_device_id { get; set; }
    }
}
