/*
 * Backs the page shown when a fingerprint is not recognised, and offers retry, enrolment or a
 * failed-identification report. The constructor does all the setup. It compares the device's
 * stored template count with its maximum to choose the warning and help text. It also counts this
 * visit as one more failed attempt in local storage and sets report-button visibility from the
 * FailedIdLogging setting. The commands then either send a retry message and go back, start
 * enrolment, or record the failure on the shared report singleton and open the next reporting
 * screen.
 */
using Syrovex.Services.Fingerprint;
using Syrovex.Messages;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Utils;
using XF.UniversalSDKPlugin;

namespace Syrovex.ViewModels.UserEnrollment
{
    public class UnidentifiedFingerprintPageViewModel : LegacyBaseViewModel
    {
        /// <summary>
        /// The number of the attempt shown on the page. The constructor replaces the initial 1 with
        /// the stored count plus one.
        /// </summary>
        private int _attempts = 1;

        public int Attempts
        {
            get => _attempts;
            set => SetProperty(ref _attempts, value);
        }

        public bool IsReportButtonVisible
        {
            get => _isReportButtonVisible;
            set => SetProperty(ref _isReportButtonVisible, value);
        }

        public bool IsEnabledNext
        {
            get => _isEnabledNext;
            set => SetProperty(ref _isEnabledNext, value);
        }

        public bool IsWarningVisible
        {
            get => _isWarningVisible;
            set => SetProperty(ref _isWarningVisible, value);
        }

        /// <summary>
        /// These text properties raise no change notification of their own, so they are set only in
        /// the constructor, before the view reads them.
        /// </summary>
        public string MessageOne
        {
            get; set;
        }
        public string MessageTwo
        {
            get; set;
        }
        public string WarningMessage
        {
            get; set;
        }

        /// <summary>
        /// Resolved through DependencyService, because the constructor receives only the navigation
        /// and dialog services.
        /// </summary>
        IFingerprintSyncService _fingerprintSyncService;

        private bool _isReportButtonVisible = true;
        private bool _isEnabledNext = true;
        private bool _isWarningVisible = true;

        public Command RetryButtonCommand
        {
            get; set;
        }

        public Command EnrolButtonCommand
        {
            get; set;
        }
        public Command ReportCommand
        {
            get; set;
        }


        public UnidentifiedFingerprintPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {


            SubTitle = "Sign in or out using your fingerprint";
            Initialize(navigationService, pageDialogService);

            bool LocationOnlyFingerprints = AppSettingsRepository.GetInstance().LocationOnlyFingerprints;

            //stores fingerprint instance to to performfingerprint operations//
            _fingerprintSyncService = DependencyService.Get<IFingerprintSyncService>();
            int MaxNumberOfTemplates = _fingerprintSyncService.GetMaxTemplateOnDevice();
            int fingerprintCount = _fingerprintSyncService.GetFingerPrintCountInDB();
            RetryButtonCommand = new Command(RetryButtonClicked);
            EnrolButtonCommand = new Command(EnrolButtonClicked);

            ReportCommand = new Command(ReportClicked);
            // True when the stored count has reached or passed the maximum, for example 500 of
            // 500. Enrolment is then blocked by disabling Next, and MessageTwo is never assigned
            // in this branch.
            if (!(fingerprintCount < MaxNumberOfTemplates))
            {
                IsEnabledNext = false;
                IsWarningVisible = true;
                WarningMessage = "The finger print sensor is at capacity on this device, please sync the device before enrolling anymore users.";
                MessageOne = "If you have previously signed in on this site, please try the fingerprint again by cleaning it and making sure the middle section of the fingerprints are centred on the sensor.";

            }
            else
            {
                // Only MessageTwo differs between these branches; MessageOne is the same text in
                // both.
                if (LocationOnlyFingerprints)
                {
                    MessageOne = "If you are new to this site press the enrol button. If you have previously been registered on another site select your name on the next screens or register as a new individual.";
                    MessageTwo = "If you have previously signed in on this site, the device may be at capacity please enrol and enter your name and select from the list on the following screen. If your name does not appear and you have enrolled previously, please contact your site administrator.";
                }
                else
                {
                    MessageOne = "If you are new to this site press the enrol button. If you have previously been registered on another site select your name on the next screens or register as a new individual.";
                    MessageTwo = "If you have previously signed in on this site, please try the fingerprint again by cleaning it and making sure the middle section of the fingerprints are centred on the sensor.";
                }
            }

            // Each construction of this view model counts as one failed attempt: a stored 2
            // becomes 3, which is both shown and saved back.
            int retryCount = LocalPropertiesStorage.GetFPRetryCount();
            retryCount = retryCount + 1;
            Attempts = retryCount;
            LocalPropertiesStorage.SaveFPRetryCount(retryCount);

            //Report button visibility
            if (AppSettingsRepository.GetInstance().FailedIdLogging)
                IsReportButtonVisible = true;
            else
                IsReportButtonVisible = false;
        }


        /// <summary>
        /// Records the attempt count and the fingerprint token type on the shared report singleton
        /// before navigating. AdminPIN4FailedIdLog chooses the PIN entry page over the manual user
        /// search, and both routes carry Page=FailedReport.
        /// </summary>
        void ReportClicked()
        {
            ReportFailedSignInOutRepository.GetInstance.IsReportingFailed = true;
            ReportFailedSignInOutRepository.GetInstance.FailedIdentRetryCount = Attempts;
            ReportFailedSignInOutRepository.GetInstance.FailedTokenTypeId = (int)DonTokenTypeName.Fingerprint;
            if (AppSettingsRepository.GetInstance().AdminPIN4FailedIdLog)
            {
                _navigationService.NavigateAsync("PinNumberInputPage?Page=FailedReport");
            }
            else
            {
                _navigationService.NavigateAsync("ManualUserSearchPage?Page=FailedReport");
            }
        }

        /// <summary>
        /// Sends FINGERPRINT_RETRY_MESSAGE to any MessagingCenter subscriber first, then returns to
        /// the previous page.
        /// </summary>
        private void RetryButtonClicked()
        {
            MessagingCenter.Send(new FingerprintInOutRetryMessage(), "FINGERPRINT_RETRY_MESSAGE");
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Hands off to the shared enrolment flow, passing FaceMatchResult.Unknown.
        /// </summary>
        private void EnrolButtonClicked()
        {
            CommonUtil.GoToEnrolment(_navigationService, _pageDialogService, FaceMatchResult.Unknown);
        }
    }
}
