/*
 * Plain data holder linking a location id to a user's unique id string.
 */
namespace Syrovex.Models
{
    public class UserLocationDefaultModel
    {
        public int LocationId { get; set; }
        public string UniqueUserId { get; set; }
    }
}
