/*
 * Pairs a user ID with a CSCS validity flag and its CSCSUseType.
 */
namespace Syrovex.Models
{
    public class CardUser
    {
        public int userID { get; set; }
        public bool CSCSIsVALID { get; set; }
        public CSCSUseType type { get; set; }
    }
}
