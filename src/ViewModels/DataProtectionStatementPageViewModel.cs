/*
 * Drives a data protection consent step that shows one of three panels: the statement with an
 * accept checkbox, a form to email a copy, and a sent confirmation. Each handler that changes
 * panels sets one panel flag true and gives the other two its negation, so one panel is visible
 * afterwards. Accepting toggles IsNextEnabled, and NextClicked advances only while it is true,
 * clearing it first. OnNavigatedTo loads the statement text and reads the Page parameter to choose
 * between enrolment, which has a step counter, and sign-in. GotoNextPage then branches on that
 * choice.
 */
using Syrovex.Network;
using Syrovex.Utils;
using Syrovex.Helper;
using Prism.Navigation;
using Prism.Commands;
using Prism.Services;
using System;
using System.Text.RegularExpressions;

namespace Syrovex.ViewModels
{
    public class DataProtectionStatementPageViewModel : LegacyBaseViewModel
    {
        /// <summary>
        /// Filled by string.Format in OnNavigatedTo with the enrolment repository's current and
        /// total steps; for example, step 3 of 7 gives "Step 3 of 7 - Data Protection".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Data Protection";
        /// <summary>
        /// Created in the constructor rather than injected; only SendClicked uses it, to request
        /// the emailed copy.
        /// </summary>
        private IRestService restService;

        /// <summary>
        /// Holds the statement text loaded in OnNavigatedTo, with the &amp;lt; and &amp;gt;
        /// entities turned back into angle brackets.
        /// </summary>
        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }

        private string _agreeMessage = "I agree to my personal data being used in this way.";
        public string AgreeMessage
        {
            get
            {
                return _agreeMessage;
            }

            set
            {
                SetProperty(ref _agreeMessage, value);
            }
        }

        private string _fullName;
        public string FullName
        {
            get
            {
                return _fullName;
            }

            set
            {
                SetProperty(ref _fullName, value);
            }
        }

        private string _email;
        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                SetProperty(ref _email, value);
            }
        }

        private string _sendToMailInstruction = "A copy of the data protection statement will be sent to your email address. Please enter details below.";
        public string SendToMailInstruction
        {
            get
            {
                return _sendToMailInstruction;
            }

            set
            {
                SetProperty(ref _sendToMailInstruction, value);
            }
        }

        /// <summary>
        /// Message shown while IsErrorVisible is true; SendClicked sets it for missing fields, a
        /// badly formed email, a failed request or no connection.
        /// </summary>
        private string _errorText;
        public string Errortext
        {
            get
            {
                return _errorText;
            }

            set
            {
                SetProperty(ref _errorText, value);
            }
        }

        private string _dSPSentSuccessfullyText = "A copy of the data protection statement has been sent to your email address.";
        public string DSPSentSuccessfullyText
        {
            get
            {
                return _dSPSentSuccessfullyText;
            }

            set
            {
                SetProperty(ref _dSPSentSuccessfullyText, value);
            }
        }

        /// <summary>
        /// Set from the Page navigation parameter; GotoNextPage reads it to choose between the
        /// enrolment route and the sign-in route.
        /// </summary>
        private bool _isEnrolment;

        public bool IsEnrolment
        {
            get
            {
                return _isEnrolment;
            }

            set
            {
                SetProperty(ref _isEnrolment, value);
            }
        }

        /// <summary>
        /// Gate read by NextClicked; it follows IsAccepted and is cleared when navigation starts.
        /// </summary>
        private bool _isNextEnabled = false;
        public bool IsNextEnabled
        {
            get
            {
                return _isNextEnabled;
            }

            set
            {
                SetProperty(ref _isNextEnabled, value);
            }
        }

        private bool _isErrorVisible;
        public bool IsErrorVisible
        {
            get
            {
                return _isErrorVisible;
            }

            set
            {
                SetProperty(ref _isErrorVisible, value);
            }
        }

        /// <summary>
        /// The three panel flags below are kept apart by the handlers: one is set true, and the
        /// other two take its negation in the same chained statement.
        /// </summary>
        private bool _isDPSAcceptView;
        public bool IsDPSAcceptView
        {
            get
            {
                return _isDPSAcceptView;
            }

            set
            {
                SetProperty(ref _isDPSAcceptView, value);
            }
        }

        private bool _isDPSSendToMailView;
        public bool IsDPSSendToMailView
        {
            get
            {
                return _isDPSSendToMailView;
            }

            set
            {
                SetProperty(ref _isDPSSendToMailView, value);
            }

        }

        private bool _isDSPSentSuccessfullyView;
        public bool IsDSPSentSuccessfullyView
        {
            get
            {
                return _isDSPSentSuccessfullyView;
            }

            set
            {
                SetProperty(ref _isDSPSentSuccessfullyView, value);
            }
        }
        private bool _isAccepted = false;
        public bool IsAccepted
        {
            get { return _isAccepted; }
            set
            {
                // Next availability mirrors the checkbox: checking enables Next and unchecking
                // disables it. IsNextEnabled is set before SetProperty runs, so it is updated even
                // when the same value is assigned again.
                if (value)
                {
                    IsNextEnabled = true;
                }
                else
                { 
                    IsNextEnabled = false;
                }
                SetProperty(ref _isAccepted, value);
            }
        }

        public DelegateCommand CheckboxButtonCommand { get; set; }
        public DelegateCommand GetACopyCommand { get; set; }
        public DelegateCommand CancelGetACopyCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// The services go to the base class first, and SetupUI runs last, so the accept panel and
        /// a disabled Next are in place once construction finishes.
        /// </summary>
        public DataProtectionStatementPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            restService = new RestService();

            GetACopyCommand = new DelegateCommand(GetACopyOfDSPClicked);
            CancelGetACopyCommand = new DelegateCommand(CancelGetACopyClicked);
            SendCommand = new DelegateCommand(SendClicked);
            CloseCommand = new DelegateCommand(CloseClicked);
            SetupUI();
        }

        private void SetupUI()
        {
            IsAccepted = false;
            IsErrorVisible = false;
            IsDPSAcceptView = true;
            // Chained assignment: both other panels get the negation of the accept flag, so with
            // accept true the email form and the confirmation are both hidden.
            IsDPSSendToMailView = IsDSPSentSuccessfullyView = !IsDPSAcceptView;
        }

        public override void NextClicked()
        {
            // Disabling Next before the async navigation means a repeated tap meanwhile finds it
            // false and does nothing.
            if (IsNextEnabled)
            {
                IsNextEnabled = false;
                GotoNextPage();
            }
        }

        private void GetACopyOfDSPClicked()
        {
            IsDPSSendToMailView = true;
            IsDPSAcceptView = IsDSPSentSuccessfullyView = !IsDPSSendToMailView;
            // Fields and error are reset each time the form opens, so entries and messages from a
            // previous attempt do not carry over.
            FullName = null;
            Email = null;
            IsErrorVisible = false;
        }

        /// <summary>
        /// Cancel and Close both return to the accept panel without touching IsAccepted, so the
        /// checkbox state and Next availability are kept.
        /// </summary>
        private void CancelGetACopyClicked()
        {
            IsDPSAcceptView = true;
            IsDPSSendToMailView = IsDSPSentSuccessfullyView = !IsDPSAcceptView;
        }

        private async void SendClicked()
        {            
            // Checks run in order: connectivity, then both fields filled, then email format, then
            // the request. The first failure sets Errortext, shows the error and stops, and the
            // form panel stays open.
            IsErrorVisible = false;
            if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                if (string.IsNullOrEmpty(FullName) || string.IsNullOrEmpty(Email))
                {
                    Errortext = "Please enter all the details.";
                    IsErrorVisible = true;
                    return;
                }

                if (!IsValidEmail(Email))
                {
                    Errortext = "Please enter a valid email address.";
                    IsErrorVisible = true;
                    return;
                }

                // Only the email is sent; FullName is checked for presence but not passed on.
                bool result = await restService.SendDSPToEmail(Email);

                if (!result)
                {
                    Errortext = "Something went wrong. Please try again.";
                    IsErrorVisible = true;
                }
                else
                {
                    // On success the confirmation becomes the single visible panel.
                    IsDSPSentSuccessfullyView = true;
                    IsDPSAcceptView = IsDPSSendToMailView = !IsDSPSentSuccessfullyView;
                }
            }
            else
            {
                Errortext = "**No internet connection.";
                IsErrorVisible = true;
            }
        }

        private bool IsValidEmail(string email)
        {
            if (!string.IsNullOrEmpty(email))
                return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            else
                return false;
        }

        private void CloseClicked()
        {
            IsDPSAcceptView = true;
            IsDPSSendToMailView = IsDSPSentSuccessfullyView = !IsDPSAcceptView;
        }

        private async void GotoNextPage()
        {

            // Enrolment route: flags the data protection update, then takes the first matching
            // page. That is contractor search when the user ID is zero or less, and fingerprint
            // capture when a sensor is present and IsFingerAvailableInDBNotInSensor is false; that
            // branch also advances the step counter. Face template comes next when facial
            // recognition is on, and photo capture otherwise.
            if (IsEnrolment)
            {
                UserEnrolmentRepository.GetInstance().IsUpdateDataProtection = true;

                if (UserEnrolmentRepository.GetInstance().UserID <= 0)
                {
                    await _navigationService.NavigateAsync("ContractorSearchPage");
                    return;
                }

                    if (LocalPropertiesStorage.GetIsSensorPresent() && !UserEnrolmentRepository.GetInstance().IsFingerAvailableInDBNotInSensor)
                    {
                        UserEnrolmentRepository.GetInstance().CurrentStep++;
                        await _navigationService.NavigateAsync("FingerprintCaptureGuidePage");
                        return;
                    }                                   

                if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                {
                    await _navigationService.NavigateAsync("FaceTemplatePage");
                    return;
                }

                await _navigationService.NavigateAsync("PhotoCapturePage");
            }
            else
            {
                // Sign-in route: flags the update, then goes to health and safety if that page is
                // visible or must be confirmed. Failing that, it goes to PPE under the same two
                // conditions, and otherwise to the camera sign-in page.
                SignInSignOutRepository.GetInstance().IsUpdateDataProtection = true;

                if (await CommonUtil.IsHSPageVisible(_database) || AppSettingsRepository.GetInstance().ShouldConfirmHealthAndSafety)
                {
                    await _navigationService.NavigateAsync("HealthAndSafetyPage");
                }
                else if (await CommonUtil.IsPPEPageVisible(_database) || AppSettingsRepository.GetInstance().ShouldConfirmPPE)
                {
                    await _navigationService.NavigateAsync("PPEPage");
                }
                else
                {
                    CommonUtil.GoToCameraSignInPage(_navigationService);
                }
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Restores Next to match the checkbox on each arrival, since NextClicked clears it on
            // the way out.
            IsNextEnabled = IsAccepted;
            Description = await _database.GetDataProtectionText();
            if (string.IsNullOrEmpty(Description))
            {
                // A null or empty statement from the database is replaced by a generic error
                // message shown in its place.
                Description = "Something went wrong. Please try again.";
            }
            else {
                // Only these two entities are unescaped; others such as &amp; stay as they are.
                if (Description.Contains("&lt;"))
                {
                    Description = Description.Replace("&lt;", "<");
                }

                if (Description.Contains("&gt;"))
                {
                    Description = Description.Replace("&gt;", ">");
                }
            }

            try
            {
                // A missing or null Page parameter leaves IsEnrolment and SubTitle as they were.
                // "Enrolment" increments the shared step counter on each arrival before the
                // subtitle is built, and any other value gives the plain subtitle. Exceptions are
                // caught and ignored.
                if (parameters["Page"]?.ToString() is string which)
                {
                    if ("Enrolment".Equals(which))
                    {
                        IsEnrolment = true;

                        UserEnrolmentRepository.GetInstance().CurrentStep++;
                        SubTitle = string.Format(SUB_TITLE_FORMAT, UserEnrolmentRepository.GetInstance().CurrentStep, UserEnrolmentRepository.GetInstance().TotalSteps);
                    }
                    else
                    {
                        IsEnrolment = false;
                        SubTitle = "Data Protection";
                    }
                }
            }
            catch (NullReferenceException) { }
            catch (Exception) { }
        }        
    }
}
