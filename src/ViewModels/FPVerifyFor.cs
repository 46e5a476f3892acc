/*
 * Assembly-internal: why a fingerprint check runs, either for evacuation or for report
 * verification.
 */
namespace Syrovex.ViewModels
{
    internal enum FPVerifyFor
    {
        EvacuationVerify,
        LogFPReportVerify
    }
}
