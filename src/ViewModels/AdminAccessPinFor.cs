/*
 * What an admin PIN is requested for, such as enrolment, on-site views, reports or evacuation;
 * Enrolment is 0.
 */
namespace Syrovex.ViewModels
{
    public enum AdminAccessPinFor
    {
        Enrolment,
        EnrolmentByCSCS,
        OnSite,
        OnSiteDetails,
        FPFailedReport,
        AdminOptions,
        SignInWithExpiredQualification,
        Evacuation,
        EvacuationConfirmation,
        EvacuationAllUsers,
        FPFailedReportVerify
    }
}
