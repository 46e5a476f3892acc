/*
 * Holds a single integer count.
 */
namespace Syrovex.Models
{
    public class TableCountModel
    {
        public int count { get; set; }
    }
}
