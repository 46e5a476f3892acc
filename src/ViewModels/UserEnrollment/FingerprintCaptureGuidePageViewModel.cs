/*
 * Shows the fingerprint-scan guide step of enrolment, titled from the shared repository's step
 * counter, and lets the operator move back or on to FingerSelectionPage.
 */
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels.UserEnrollment
{
    public class FingerprintCaptureGuidePageViewModel : LegacyBaseViewModel
    {
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Fingerprint Scan";

        public FingerprintCaptureGuidePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);

            SubTitle = string.Format(SUB_TITLE_FORMAT, UserEnrolmentRepository.GetInstance().CurrentStep, UserEnrolmentRepository.GetInstance().TotalSteps);
        }

        public override void BackClicked()
        {
            AppCenterLogging.LogEvent("FingerprintCaptureGuidePage -> BackClicked");
            // Undoes the step advance made before this page, so the previous page shows its own
            // step number again.
            UserEnrolmentRepository.GetInstance().CurrentStep--;
            base.BackClicked();
        }

        public override void NextClicked()
        {
            AppCenterLogging.LogEvent("FingerprintCaptureGuidePage -> NextClicked");
            // The button is disabled before navigating so repeated taps cannot queue more
            // navigations; OnNavigatedTo enables it again when the page is shown.
            IsNextButtonEnable = false;
            _navigationService.NavigateAsync("FingerSelectionPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            IsNextButtonEnable = true;
        }
    }
}
