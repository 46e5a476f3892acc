/*
 * Signed-in user data: two strings, a single-user mode value and a zone ID.
 */
namespace Syrovex.Models
{
    public class SignedInUserModel
    {
        public string first { get; set; }
        public string second { get; set; }
        public int singleUserMode { get; set; }
        public int zoneID { get; set; }

    }

   
}
