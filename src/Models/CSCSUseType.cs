/*
 * Card use modes: single, dual, enroll or failed; single is 0, the default.
 */
namespace Syrovex.Models
{
    public enum CSCSUseType
    {
        single,
        dual,
        failed,
        enroll
    }
}
