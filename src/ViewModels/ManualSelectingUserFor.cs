/*
 * Assembly-internal: why a user is picked manually; Evacuation is 0, the default.
 */
namespace Syrovex.ViewModels
{
    internal enum ManualSelectingUserFor
    {
        Evacuation,
        LogFPReport,
        LogFPReportVerify
    }
}
