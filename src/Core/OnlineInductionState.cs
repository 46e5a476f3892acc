/*
 * Numbering starts at 1, so the default value 0 matches no state.
 */
namespace Syrovex.Core
{
    public enum OnlineInductionState
    {
        Pending = 1,
        
        Accepted = 2,
        
        Rejected = 3
    }
}
