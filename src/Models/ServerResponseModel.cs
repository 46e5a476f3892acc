/*
 * Server reply with a success flag and an integer code.
 */
namespace Syrovex.Models
{
    public class ServerResponseModel
    {
        public bool success { get; set; }
        public int code { get; set; }
    }
}
