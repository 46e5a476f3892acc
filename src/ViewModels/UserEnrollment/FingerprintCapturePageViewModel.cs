/*
 * Prompts for one finger, picked by which finger positions the capture service holds. It reacts
 * only to sensor-message notifications while the page is shown. An accepted grade marks the finger
 * captured and returns to the selection page. A refused grade shows the reason and goes back
 * through BackClicked, which clears that finger's position. Cancel confirmed wipes both the
 * enrolment repository and the fingerprint data.
 */
using Syrovex.Messages;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// Captures the finger chosen on FingerSelectionPage: the sensor reports a capture as a
    /// SensorMessage, the capture service grades it, and the page goes back to the selection. A
    /// refused capture, or Back, clears the finger so it is chosen again.
    /// </summary>
    public class FingerprintCapturePageViewModel : LegacyBaseViewModel
    {
        /// <summary>
        /// For example, step 3 of 5 reads "Step 3 of 5 - Fingerprint Scan".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Fingerprint Scan";

        private readonly IFingerprintCaptureService _fingerprintCaptureService;
        private readonly UserEnrolmentRepository _userRepository;
        /// <summary>
        /// This is set on each arrival. It decides which quality test runs and which position Back
        /// clears.
        /// </summary>
        private bool _isSecondFinger;

        private string _captureText;
        public string CaptureText
        {
            get => _captureText;
            set => SetProperty(ref _captureText, value);
        }

        public FingerprintCapturePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IFingerprintCaptureService fingerprintCaptureService)
        {
            Initialize(navigationService, pageDialogService);
            _fingerprintCaptureService = fingerprintCaptureService;
            _userRepository = UserEnrolmentRepository.GetInstance();
            // In edit mode the operative's name replaces the step count.
            SubTitle = _userRepository.IsEditModeActive
                ? $"Edit Operative Details - {_userRepository.FirstName} {_userRepository.LastName}"
                : string.Format(SUB_TITLE_FORMAT, _userRepository.CurrentStep, _userRepository.TotalSteps);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Positions read back as token numbers 21-30 for finger index 0-9.
            _isSecondFinger = _fingerprintCaptureService.GetFingerPosition2() > -1;
            int position = _isSecondFinger ? _fingerprintCaptureService.GetFingerPosition2() : _fingerprintCaptureService.GetFingerPosition1();
            // Subtracting 21 turns the token number into a list index. For token 23: index 2,
            // "Right middle", so the prompt reads "Place your right middle finger on the sensor".
            CaptureText = $"Place your {Constants.TOTAL_FINGER_LIST[position - 21].ToLower()} finger on the sensor";
            // Only SensorMessage statuses react. The handler runs on the main thread because it
            // shows dialogs and navigates.
            MessagingCenter.Subscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE", message =>
            {
                if (message.fingerPrintStatus == FingerPrintStatus.SensorMessage)
                    Device.BeginInvokeOnMainThread(OnFingerCaptured);
            });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Unsubscribing here stops a later sensor message from grading a capture while another
            // page is showing.
            MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
        }

        private async void OnFingerCaptured()
        {
            // The second finger uses FingerprintQualityTest and the first finger uses
            // FingerprintQualityTestForFinger1.
            FingerprintEnrolStatus status = _isSecondFinger
                ? _fingerprintCaptureService.FingerprintQualityTest()
                : _fingerprintCaptureService.FingerprintQualityTestForFinger1();
            // Both green and yellow grades count as accepted.
            if (status == FingerprintEnrolStatus.CaptureQualityGreen || status == FingerprintEnrolStatus.CaptureQualityYellow)
            {
                _fingerprintCaptureService.SetIsCapturedFP(true);
                await _navigationService.GoBackAsync();
                return;
            }

            string message;
            switch (status)
            {
                case FingerprintEnrolStatus.SameFinger:
                    message = "Both scans are of the same finger. Please choose a different second finger.";
                    break;
                case FingerprintEnrolStatus.UserAlreadyExists:
                    message = "This fingerprint is already registered on this device.";
                    break;
                case FingerprintEnrolStatus.CaptureQualityRed:
                    message = "The fingerprint scan quality is too low. Please try again.";
                    break;
                // Every other status, including sensor failures, gets the general error text.
                default:
                    message = "An error occurred with the sensor whilst capturing fingerprint template. Please try again.";
                    break;
            }
            await _pageDialogService.DisplayAlertAsync("Alert", message, "Ok");
            // After the alert, going back through BackClicked clears the refused finger, so the
            // selection page asks for it again.
            BackClicked();
        }

        /// <summary>
        /// The finger being captured is cleared, so the selection page asks for it again.
        /// </summary>
        public override void BackClicked()
        {
            // The position cleared follows the _isSecondFinger value set on arrival.
            if (_isSecondFinger)
                _fingerprintCaptureService.ResetFingerPosition2();
            else
                _fingerprintCaptureService.ResetFingerPosition1();
            base.BackClicked();
        }

        public override void CancelYesClicked()
        {
            // Both stores are emptied before returning to the root, so the next enrolment starts
            // with no data from this one.
            _userRepository.Reset();
            _fingerprintCaptureService.ResetFingerprintRepository();
            base.CancelYesClicked();
        }
    }
}
