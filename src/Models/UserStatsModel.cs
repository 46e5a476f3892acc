/*
 * Groups a count with a sequence of per-user stats; Count is set on its own, not derived from the
 * sequence.
 */
using System.Collections.Generic;

namespace Syrovex.Models
{
    public class UserStatsModel
    {
        public int Count { get; set; }
        public IEnumerable<UserStatModel> UserStats { get; set; }
    }
}
