/*
 * Enrolment next-page choices, based on the outcome of the fingerprint or manual lookup.
 */
namespace Syrovex.ViewModels.UserEnrollment
{
    public enum NextPageType
    {
        FPPresentInDbNotInSensor,
        FPNotFound,
        NewUser,
        ManualNotFound
    }
}
