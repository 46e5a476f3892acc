/*
 * Drives a page where the user picks two fingers, one at a time, for fingerprint capture, either
 * while enrolling a new user or while editing an existing user's template. The chosen fingers are
 * held by the injected capture service as position 1 and position 2. Each tap stores one position
 * and highlights that finger, and Next moves on to capture it. Each time the page is shown again,
 * OnNavigatedTo reads the stored positions back to mark finished fingers and to choose messages
 * and button states. The shared UserEnrolmentRepository singleton supplies edit mode, step
 * counters and user details. In edit mode, Next either asks to reset the fingerprints or saves the
 * new template, depending on how the page was reached.
 */
using System;
using Syrovex.Data;
using Syrovex.Messages;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// Bindable state for a picture of both hands: ten highlight flags for the finger just tapped,
    /// ten done flags for fingers already captured, and the texts, colors and button states around
    /// them. SubTitle, Initialize, _navigationService, _pageDialogService and the Back, Cancel and
    /// Next handlers it overrides come from LegacyBaseViewModel.
    /// </summary>
    public class FingerSelectionPageViewModel : LegacyBaseViewModel
    {

        /// <summary>
        /// Zero-based finger indices of the fingers already captured, or -1 when none. They are set
        /// only in OnNavigatedTo from the service's stored positions and cleared in ResetClicked. A
        /// tap in FingerClicked does not change them.
        /// </summary>
        private int selectedFirstFinger = -1;
        private int selectedSecondFinger = -1;
        /// <summary>
        /// Filled with CurrentStep and TotalSteps, so step 3 of 7 gives "Step 3 of 7 - Fingerprint
        /// Scan". It is used only outside edit mode.
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Fingerprint Scan";

        /// <summary>
        /// The numbered messages match the page states set in OnNavigatedTo: 1 when no finger is
        /// captured, 2 when one is, and 3 when both are. Message 4 serves the edit-reset arrival,
        /// and bottom message 5 replaces 3 when saving in edit mode.
        /// </summary>
        private const string HEADER_MESSAGE_1 = "What finger would you like to scan first?";
        private const string HEADER_MESSAGE_2 = "What finger would you like to scan next?";
        private const string HEADER_MESSAGE_3 = "Fingerprint scan completed";
        private const string BOTTOM_MESSAGE_1 = "You will need to provide fingerprint scans for two fingers. Tap the first finger you would like to scan.";
        private const string BOTTOM_MESSAGE_2 = "Tap the second finger you would like to scan.";
        private const string BOTTOM_MESSAGE_3 = "You have provided fingerprint scans for two fingers. Tap next to continue.";
        private const string HEADER_MESSAGE_4 = "Current fingerprint capture";
        /// <summary>
        /// OnNavigatedTo fills {0} with either "two fingers" or "One finger".
        /// </summary>
        private const string BOTTOM_MESSAGE_4 = "You have provided fingerprint scan for {0}. Tap reset to restart fingerprint scan.";
        private const string BOTTOM_MESSAGE_5 = "You have provided fingerprint scans for two fingers. Tap save to continue";

        /// <summary>
        /// Holds the two chosen finger positions across page visits. This view model reads, sets
        /// and resets them through the service and keeps no copy of its own except
        /// selectedFirstFinger and selectedSecondFinger.
        /// </summary>
        private readonly IFingerprintCaptureService _fingerprintCaptureService;
        /// <summary>
        /// Taken from GetInstance, so every page using the singleton sees the same edit mode, step
        /// counters, user id and names.
        /// </summary>
        private readonly UserEnrolmentRepository _userRepository;

        /// <summary>
        /// True when the page was last reached with a "Page" parameter of "EditOperative". It
        /// selects the reset-confirmation path in NextClicked and the "Reset" button label.
        /// </summary>
        private bool isFingerprintEditActive;

        /// <summary>
        /// Holds either one of the prompt constants or "&lt;finger name&gt; finger selected" after
        /// a tap.
        /// </summary>
        public string SelectedFingerText
        {
            get => _selectedFingerText;
            set => SetProperty(ref _selectedFingerText, value);
        }

        public string TopMessage
        {
            get => _topMessage;
            set => SetProperty(ref _topMessage, value);
        }

        /// <summary>
        /// Uses the TextColor resource for prompts and the SelectionColor resource once a finger
        /// has been tapped.
        /// </summary>
        public Color SelectedFingerTextColor
        {
            get => _selectedFingerTextColor;
            set => SetProperty(ref _selectedFingerTextColor, value);
        }

        /// <summary>
        /// Hidden once a tap is handled, and shown again if the tap's parameter cannot be parsed.
        /// </summary>
        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            set => SetProperty(ref _isInfoVisible, value);
        }

        public bool IsSelectedMessageVisible
        {
            get => _isSelectedMessageVisible;
            set => SetProperty(ref _isSelectedMessageVisible, value);
        }

        /// <summary>
        /// Gates NextClicked. NextClicked clears this flag on entry, so a second tap while a dialog
        /// or navigation is awaited does nothing.
        /// </summary>
        public bool IsEnabledNext
        {
            get => _isEnabledNext;
            set => SetProperty(ref _isEnabledNext, value);
        }

        /// <summary>
        /// Turned off while the page waits for a second finger, and once both fingers are captured
        /// outside the edit-reset arrival.
        /// </summary>
        public bool IsEnabledBack
        {
            get => _isEnabledBack;
            set => SetProperty(ref _isEnabledBack, value);
        }

        /// <summary>
        /// Shown when both positions are stored, except on the edit-reset arrival. In edit mode,
        /// NextClicked uses it to choose the save branch.
        /// </summary>
        public bool IsCompleteTickVisible
        {
            get => _isCompleteTickVisible;
            set => SetProperty(ref _isCompleteTickVisible, value);
        }

        /// <summary>
        /// The ten highlight flags mark the finger just tapped. OnFingerSelectionUIChange sets at
        /// most one of them true, and OnNavigatedTo and ResetClicked clear all of them.
        /// </summary>
        public bool IsLeftLittleVisible
        {
            get => _isLeftLittleVisible;
            set => SetProperty(ref _isLeftLittleVisible, value);
        }

        public bool IsLeftRingVisible
        {
            get => _isLeftRingVisible;
            set => SetProperty(ref _isLeftRingVisible, value);
        }

        public bool IsLeftMiddleVisible
        {
            get => _isLeftMiddleVisible;
            set => SetProperty(ref _isLeftMiddleVisible, value);
        }

        public bool IsLeftIndexVisible
        {
            get => _isLeftIndexVisible;
            set => SetProperty(ref _isLeftIndexVisible, value);
        }

        public bool IsLeftThumbVisible
        {
            get => _isLeftThumbVisible;
            set => SetProperty(ref _isLeftThumbVisible, value);
        }

        public bool IsRightLittleVisible
        {
            get => _isRightLittleVisible;
            set => SetProperty(ref _isRightLittleVisible, value);
        }

        public bool IsRightRingVisible
        {
            get => _isRightRingVisible;
            set => SetProperty(ref _isRightRingVisible, value);
        }

        public bool IsRightMiddleVisible
        {
            get => _isRightMiddleVisible;
            set => SetProperty(ref _isRightMiddleVisible, value);
        }

        public bool IsRightIndexVisible
        {
            get => _isRightIndexVisible;
            set => SetProperty(ref _isRightIndexVisible, value);
        }

        public bool IsRightThumbVisible
        {
            get => _isRightThumbVisible;
            set => SetProperty(ref _isRightThumbVisible, value);
        }

        /// <summary>
        /// The ten done flags mark fingers whose positions are already stored.
        /// ShowDoneFingerSelection can set up to two of them.
        /// </summary>
        public bool IsLeftLittleDoneVisible
        {
            get => _isLeftLittleDoneVisible;
            set => SetProperty(ref _isLeftLittleDoneVisible, value);
        }

        public bool IsLeftRingDoneVisible
        {
            get => _isLeftRingDoneVisible;
            set => SetProperty(ref _isLeftRingDoneVisible, value);
        }

        public bool IsLeftMiddleDoneVisible
        {
            get => _isLeftMiddleDoneVisible;
            set => SetProperty(ref _isLeftMiddleDoneVisible, value);
        }

        public bool IsLeftIndexDoneVisible
        {
            get => _isLeftIndexDoneVisible;
            set => SetProperty(ref _isLeftIndexDoneVisible, value);
        }

        public bool IsLeftThumbDoneVisible
        {
            get => _isLeftThumbDoneVisible;
            set => SetProperty(ref _isLeftThumbDoneVisible, value);
        }

        public bool IsRightLittleDoneVisible
        {
            get => _isRightLittleDoneVisible;
            set => SetProperty(ref _isRightLittleDoneVisible, value);
        }

        public bool IsRightRingDoneVisible
        {
            get => _isRightRingDoneVisible;
            set => SetProperty(ref _isRightRingDoneVisible, value);
        }

        public bool IsRightMiddleDoneVisible
        {
            get => _isRightMiddleDoneVisible;
            set => SetProperty(ref _isRightMiddleDoneVisible, value);
        }

        public bool IsRightIndexDoneVisible
        {
            get => _isRightIndexDoneVisible;
            set => SetProperty(ref _isRightIndexDoneVisible, value);
        }

        public bool IsRightThumbDoneVisible
        {
            get => _isRightThumbDoneVisible;
            set => SetProperty(ref _isRightThumbDoneVisible, value);
        }

        /// <summary>
        /// Holds "Next", "Reset" or "Save", chosen in OnNavigatedTo from edit mode, the arrival
        /// page and whether both positions are stored.
        /// </summary>
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        /// <summary>
        /// Set once in the constructor: hidden in edit mode and shown during enrolment.
        /// </summary>
        public bool ResetIsVisible
        {
            get => _resetIsVisible;
            set => SetProperty(ref _resetIsVisible, value);
        }

        public DelegateCommand ResetCommand { get; set; }
        /// <summary>
        /// Receives the tapped finger's index as a string, which FingerClicked parses.
        /// </summary>
        public Command<string> FingerClickedCommand { get; set; }

        #region Private member variable & function

        private string _selectedFingerText;
        /// <summary>
        /// Read from Application.Current.Resources when the view model is constructed, so the
        /// "TextColor" key must already exist by then.
        /// </summary>
        private Color _selectedFingerTextColor = (Color)Application.Current.Resources["TextColor"];
        private string _topMessage;
        private bool _isInfoVisible = true;
        private bool _isSelectedMessageVisible = false;
        private bool _isEnabledNext = false;
        private bool _isEnabledBack = true;
        private bool _isCompleteTickVisible = false;
        private bool _isLeftLittleVisible = false;
        private bool _isLeftRingVisible = false;
        private bool _isLeftMiddleVisible = false;
        private bool _isLeftIndexVisible = false;
        private bool _isLeftThumbVisible = false;
        private bool _isRightLittleVisible = false;
        private bool _isRightRingVisible = false;
        private bool _isRightMiddleVisible = false;
        private bool _isRightIndexVisible = false;
        private bool _isRightThumbVisible = false;
        private bool _isLeftLittleDoneVisible = false;
        private bool _isLeftRingDoneVisible = false;
        private bool _isLeftMiddleDoneVisible = false;
        private bool _isLeftIndexDoneVisible = false;
        private bool _isLeftThumbDoneVisible = false;
        private bool _isRightLittleDoneVisible = false;
        private bool _isRightRingDoneVisible = false;
        private bool _isRightMiddleDoneVisible = false;
        private bool _isRightIndexDoneVisible = false;
        private bool _isRightThumbDoneVisible = false;
        private string _buttonText;
        private bool _resetIsVisible = false;

        /// <summary>
        /// Clears both stored positions in the service and the local selections, and hides every
        /// highlight and done mark, so the next tap is treated as the first finger. TopMessage,
        /// SelectedFingerText and IsEnabledBack keep their previous values.
        /// </summary>
        private void ResetClicked()
        {
            AppCenterLogging.LogEvent("FingerSelectionPage -> ResetClicked");

            _fingerprintCaptureService.ResetFingerPosition1();
            _fingerprintCaptureService.ResetFingerPosition2();
            selectedFirstFinger = -1;
            selectedSecondFinger = -1;

            IsLeftLittleDoneVisible = false;
            IsLeftRingDoneVisible = false;
            IsLeftMiddleDoneVisible = false;
            IsLeftIndexDoneVisible = false;
            IsLeftThumbDoneVisible = false;

            IsRightThumbDoneVisible = false;
            IsRightIndexDoneVisible = false;
            IsRightMiddleDoneVisible = false;
            IsRightRingDoneVisible = false;
            IsRightLittleDoneVisible = false;

            IsLeftLittleVisible = false;
            IsLeftRingVisible = false;
            IsLeftMiddleVisible = false;
            IsLeftIndexVisible = false;
            IsLeftThumbVisible = false;

            IsRightThumbVisible = false;
            IsRightIndexVisible = false;
            IsRightMiddleVisible = false;
            IsRightRingVisible = false;
            IsRightLittleVisible = false;

            // Prevents an issue where if the user had selected fingers for a successful enrolment and pressed reset
            // it is possible to navigate through the screen without reselecting a finger.
            IsEnabledNext = false;
        }

        /// <summary>
        /// Handles a finger tap. With no finger captured, tapping "6" parses to 6, highlights the
        /// left index finger and stores 6 as position 1. Because selectedFirstFinger is not updated
        /// here, later taps before leaving the page replace that choice instead of choosing a
        /// second finger.
        /// </summary>
        private void FingerClicked(string fingerIndex)
        {
            AppCenterLogging.LogEvent("FingerSelectionPage -> FingerClicked");

            Console.WriteLine(fingerIndex);
            try
            {
                // Once both fingers are captured, taps are ignored until ResetClicked clears the
                // selections.
                if (selectedFirstFinger > -1 && selectedSecondFinger > -1)
                {
                    return;
                }

                // Only a first finger is chosen, so this tap picks the second. The highlight is
                // redrawn and the value passed on as position 2 only when it differs from the
                // first finger.
                if (selectedFirstFinger > -1)
                {
                    // short.Parse turns a parameter such as "3" into 3, which is then widened to
                    // int.
                    int fingerPosition = short.Parse(fingerIndex);
                    if (selectedFirstFinger != fingerPosition)
                    {
                        OnFingerSelectionUIChange(fingerPosition);
                        _fingerprintCaptureService.SetFingerPosition2(fingerPosition);
                    }
                }
                else
                {
                    // With no finger captured, every tap selects or replaces position 1.
                    int fingerPosition = short.Parse(fingerIndex);
                    OnFingerSelectionUIChange(fingerPosition);
                    _fingerprintCaptureService.SetFingerPosition1(fingerPosition);
                }
            }
            catch (FormatException ex)
            {
                // Only a non-numeric parameter is handled: the prompt area returns in place of the
                // selection text and nothing is stored.
                AppCenterLogging.LogCrash(ex);
                IsSelectedMessageVisible = false;
                IsInfoVisible = true;
            }
        }

        #endregion

        /// <summary>
        /// Takes the repository singleton before Initialize and logs its token count, its
        /// finger-availability flag and both stored positions to the local log. It then sets the
        /// subtitle and reset visibility by mode and builds the two commands.
        /// </summary>
        public FingerSelectionPageViewModel(INavigationService navigationService,
            IFingerprintCaptureService fingerprintCaptureService, IPageDialogService pageDialogService)
        {
            _userRepository = UserEnrolmentRepository.GetInstance();
            Initialize(navigationService, pageDialogService);
            _fingerprintCaptureService = fingerprintCaptureService;

            LocalPropertiesStorage.WriteInLocalLog("FingerSelectionPageViewModel -> UserRepository.Tokens : " + _userRepository.TokenCount);
            LocalPropertiesStorage.WriteInLocalLog("FingerSelectionPageViewModel -> UserRepository.IsFingerAvailableInDBNotInSensor : " + _userRepository.IsFingerAvailableInDBNotInSensor);

            LocalPropertiesStorage.WriteInLocalLog("FingerSelectionPageViewModel -> fingerprintCaptureService.GetFingerPosition1 : " + _fingerprintCaptureService.GetFingerPosition1());
            LocalPropertiesStorage.WriteInLocalLog("FingerSelectionPageViewModel -> fingerprintCaptureService.GetFingerPosition2 : " + _fingerprintCaptureService.GetFingerPosition2());
            

            if (_userRepository.IsEditModeActive)
            {
                // Since template edit progress has only 1 step of finger capture, set its total steps
                SubTitle = $"Edit Operative Details - {_userRepository.FirstName} {_userRepository.LastName}";
                _userRepository.TotalSteps = Enum.GetNames(typeof(EditFingerPrintSteps)).Length;
                ResetIsVisible = false;
            }
            else
            {
                // Outside edit mode, the subtitle shows the enrolment step counters through
                // SUB_TITLE_FORMAT.
                SubTitle = string.Format(SUB_TITLE_FORMAT, _userRepository.CurrentStep, _userRepository.TotalSteps);
                ResetIsVisible = true;
            }

            ResetCommand = new DelegateCommand(ResetClicked);

            FingerClickedCommand = new Command<string>(FingerClicked);

            // Starts false. OnNavigatedTo overwrites it whenever a "Page" parameter arrives.
            isFingerprintEditActive = false;
        }

        /// <summary>
        /// During enrolment, Back clears the position that was about to be captured. With only the
        /// first finger stored, position 2 is cleared; with none stored, position 1 is cleared;
        /// with both stored, nothing is cleared. Edit mode clears nothing, and the base handler
        /// then runs in every case.
        /// </summary>
        public override void BackClicked()
        {
            AppCenterLogging.LogEvent("FingerSelectionPage -> BackClicked");

            if (!_userRepository.IsEditModeActive)
            {
                if (selectedFirstFinger > -1 && selectedSecondFinger > -1)
                {
                    // do nothing
                }
                else if (selectedFirstFinger > -1)
                {
                    _fingerprintCaptureService.ResetFingerPosition2();
                }
                else
                {
                    _fingerprintCaptureService.ResetFingerPosition1();
                }
            }

            base.BackClicked();
        }

        /// <summary>
        /// A confirmed cancel resets the user repository and the capture service's fingerprint data
        /// before the base handler runs, discarding the enrolment in progress.
        /// </summary>
        public override void CancelYesClicked()
        {
            _userRepository.Reset();

            _fingerprintCaptureService.ResetFingerprintRepository();

            base.CancelYesClicked();
        }

        /// <summary>
        /// Next checks three paths in this order. First, edit mode reached from EditOperative asks
        /// whether to reset the fingerprints. Second, edit mode with both fingers captured saves
        /// the template. Otherwise, enrolment moves past fingerprints once both are captured, or
        /// goes to the capture page for the finger just tapped.
        /// </summary>
        public override async void NextClicked()
        {
            AppCenterLogging.LogEvent("FingerSelectionPage -> NextClicked");
            if (IsEnabledNext)
            {
                // Cleared before any await so repeated taps during a dialog or navigation are
                // dropped. A path that stays on this page has to set it back.
                IsEnabledNext = false;

                if (_userRepository.IsEditModeActive && isFingerprintEditActive)
                {
                    // DisplayAlertAsync with accept and cancel buttons returns true when "Yes" is
                    // chosen.
                    bool result = await _pageDialogService.DisplayAlertAsync("Message", "Are you sure you want to reset your fingerprints?", "Yes", "No");
                    if (result)
                    {
                        // Confirming clears both positions and the sensor user, then restarts the
                        // edit flow at its guide step.
                        _fingerprintCaptureService.ResetFingerPosition1();
                        _fingerprintCaptureService.ResetFingerPosition2();
                        _fingerprintCaptureService.ResetFPSensorUser();

                        _userRepository.CurrentStep = (int)EditFingerPrintSteps.STEP1FINGERPRINTGUIDE;
                        await _navigationService.NavigateAsync("FingerprintCaptureGuidePage");
                    }
                    else
                    {
                        // On "No" nothing is cleared, and Next is enabled again so the user can
                        // choose once more.
                        IsEnabledNext = true;
                    }
                }
                else if (_userRepository.IsEditModeActive && IsCompleteTickVisible)
                {
                    // Navigation to OptionsToEditPage happens whether or not the save worked. Only
                    // a successful save marks the local database as changed.
                    bool fingerprintUpdateResult = await UpdateFingerprintTemplate();
                    if (fingerprintUpdateResult)
                    {
                        LocalPropertiesStorage.SaveIsDBHasChanges(true);
                    }
                    await _navigationService.NavigateAsync("OptionsToEditPage");
                }
                else
                {
                    if (selectedFirstFinger > -1 && selectedSecondFinger > -1)
                    {
                        // go forward in enrolment process - next screen photos
                        if ((AppSettingsRepository.GetInstance()).IsFacialRecognition)
                        {
                            // With facial recognition enabled, the next page is FaceTemplatePage;
                            // otherwise it is PhotoCapturePage. Next is enabled again only on the
                            // face path, after that navigation's task completes.
                            IsEnabledNext = false;
                            await _navigationService.NavigateAsync("FaceTemplatePage");
                            IsEnabledNext = true;
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("PhotoCapturePage");
                        }
                    }
                    else
                    {
                        // Reached after a tap enabled Next while fewer than two fingers were
                        // captured, so the capture page runs for the finger just chosen.
                        await _navigationService.NavigateAsync("FingerprintCapturePage");
                    }
                }
            }
        }

        /// <summary>
        /// Saves the captured template for the current UserID through the capture service, shows a
        /// dialog for the outcome, and returns true only for SuccessfullySaved. Database and sensor
        /// failures are also written to the local log with the user's name and id. UnexpectedError
        /// and any other status share the generic retry message.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateFingerprintTemplate()
        {
            bool fingerprintUpdateSuccessful;
            FingerprintEnrolStatus fingerPrintStatus = await _fingerprintCaptureService.SaveFingerprintInDB(_userRepository.UserID);
            switch (fingerPrintStatus)
            {
                case FingerprintEnrolStatus.SuccessfullySaved:
                    await _pageDialogService.DisplayAlertAsync("Message",
                        "Fingerprint template has been updated successfully.",
                        "Ok");
                    fingerprintUpdateSuccessful = true;
                    break;
                case FingerprintEnrolStatus.ErrorForFPDatabase:
                    LocalPropertiesStorage.WriteInLocalLog("Failed edit fingerprint to DB for User:" + _userRepository.FirstName + " " + _userRepository.LastName + ", Id:" +
                        _userRepository.UserID);

                    await _pageDialogService.DisplayAlertAsync("Alert",
                    "An unexpected error occurred when trying to save fingerprint templates in database.\nPlease reboot device and enrol again. If problem persists contact Syrovex support.",
                    "Ok");
                    fingerprintUpdateSuccessful = false;
                    break;
                case FingerprintEnrolStatus.ErrorForFPSensor:
                    LocalPropertiesStorage.WriteInLocalLog("Failed to edit fingerprint to sensor for User:"+ _userRepository.FirstName + " " + _userRepository.LastName +", Id:"+
                        _userRepository.UserID);

                    await _pageDialogService.DisplayAlertAsync("Alert",
                    "An unexpected error occurred when trying to save fingerprint templates in fingerprint sensor.\nPlease reboot device and enrol again. If problem persists contact Syrovex support.",
                    "Ok");
                    fingerprintUpdateSuccessful = false;
                    break;
                case FingerprintEnrolStatus.UnexpectedError:
                default:
                    await _pageDialogService.DisplayAlertAsync("Alert",
                        "An error occurred with the sensor whilst capturing fingerprint template. Please try again.",
                        "Ok");
                    fingerprintUpdateSuccessful = false;
                    break;
            }
            return fingerprintUpdateSuccessful;
        }

        /// <summary>
        /// Leaving the page changes nothing, because the chosen positions already live in the
        /// capture service.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // do nothing
        }

        /// <summary>
        /// Rebuilds the page from the stored positions each time it is shown, so returning from the
        /// capture page reflects what was captured there.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // isFingerprintEditActive changes only when a "Page" value is supplied. Arriving
            // without one keeps the previous value.
            string pageFrom = parameters["Page"]?.ToString();
            if (pageFrom != null)
            {
                isFingerprintEditActive = "EditOperative".Equals(pageFrom);
            }
            // Shows "Reset" only in edit mode when arriving from EditOperative. The both-captured
            // branch below may change it to "Save".
            ButtonText = _userRepository.IsEditModeActive ? isFingerprintEditActive ? "Reset" : "Next" : "Next";

            int fingerPosition1 = _fingerprintCaptureService.GetFingerPosition1();
            int fingerPosition2 = _fingerprintCaptureService.GetFingerPosition2();

            // With both positions stored, both fingers are marked done and Next is enabled.
            if (fingerPosition1 > -1 && fingerPosition2 > -1)
            {
                // The stored positions are shifted down by 21 to the 0–9 indices used by
                // ShowDoneFinger. A stored 22, for example, becomes 1, the right index finger.
                selectedFirstFinger = fingerPosition1 - 21;
                selectedSecondFinger = fingerPosition2 - 21;
                ShowDoneFingerSelection(selectedFirstFinger, selectedSecondFinger);
                // The edit-reset arrival shows the current capture with Back enabled and the
                // "Reset" label. Any other arrival shows the completion tick, disables Back, and
                // labels the button "Save" in edit mode.
                if (_userRepository.IsEditModeActive && isFingerprintEditActive)
                {
                    TopMessage = HEADER_MESSAGE_4;
                    SelectedFingerText = string.Format(BOTTOM_MESSAGE_4, "two fingers");
                    IsEnabledBack = true;
                }
                else
                {
                    TopMessage = HEADER_MESSAGE_3;
                    SelectedFingerText = _userRepository.IsEditModeActive ? BOTTOM_MESSAGE_5 : BOTTOM_MESSAGE_3;
                    IsCompleteTickVisible = true;
                    IsEnabledBack = false;
                    ButtonText = _userRepository.IsEditModeActive ? "Save" : "Next";
                }
                IsSelectedMessageVisible = true;
                IsEnabledNext = true;
            }
            else if (fingerPosition1 > -1)
            {
                // With only position 1 stored, that finger is marked done and the page prompts for
                // the second finger.
                selectedFirstFinger = fingerPosition1 - 21;
                ShowDoneFingerSelection(selectedFirstFinger, -1);

                if (_userRepository.IsEditModeActive)
                {
                    _userRepository.CurrentStep = (int)EditFingerPrintSteps.STEP3TAKEFINGERPRINT; // Since, in edit it is one finger selection.
                }

                // The edit-reset arrival only reports the single capture, leaving Next, Back and
                // message visibility as they were.
                if (_userRepository.IsEditModeActive && isFingerprintEditActive)
                {
                    TopMessage = HEADER_MESSAGE_4;
                    SelectedFingerText = string.Format(BOTTOM_MESSAGE_4, "One finger");
                    
                }
                else
                {

                    // During enrolment, Back and Next stay off until a new tap enables Next
                    // through OnFingerSelectionUIChange.
                    TopMessage = HEADER_MESSAGE_2;
                    SelectedFingerText = BOTTOM_MESSAGE_2;
                    IsSelectedMessageVisible = true;

                    SelectedFingerTextColor = (Color)Application.Current.Resources["TextColor"];

                    IsEnabledBack = false;
                    IsEnabledNext = false;
                }
            }
            else
            {
                // With no position stored, the page prompts for the first finger with Next
                // disabled.
                if (_userRepository.IsEditModeActive)
                {
                    _userRepository.CurrentStep = (int)EditFingerPrintSteps.STEP2TAKEFINGERPRINT; // start with selection of finger index 2 for editing fingerprint
                }

                TopMessage = HEADER_MESSAGE_1;
                SelectedFingerText = BOTTOM_MESSAGE_1;
                IsSelectedMessageVisible = true;

                SelectedFingerTextColor = (Color)Application.Current.Resources["TextColor"];

                IsEnabledNext = false;
            }

            // Highlights from an earlier tap are cleared on every arrival, so only the done marks
            // set by ShowDoneFingerSelection remain.
            IsLeftLittleVisible = false;
            IsLeftRingVisible = false;
            IsLeftMiddleVisible = false;
            IsLeftIndexVisible = false;
            IsLeftThumbVisible = false;

            IsRightThumbVisible = false;
            IsRightIndexVisible = false;
            IsRightMiddleVisible = false;
            IsRightRingVisible = false;
            IsRightLittleVisible = false;

        }

        /// <summary>
        /// Shows the tapped finger as the current choice. It enables Next, swaps the info area for
        /// the selection text in the SelectionColor resource, and turns on one highlight flag for
        /// indices 0–9; any other index clears every highlight.
        /// </summary>
        private void OnFingerSelectionUIChange(int fingerNumber)
        {
            IsSelectedMessageVisible = true;
            IsInfoVisible = false;

            IsEnabledNext = true;

            // Constants.TOTAL_FINGER_LIST is indexed before the switch, so the index must be valid
            // for that list. Index 1, for instance, shows entry 1 followed by " finger selected".
            SelectedFingerText = Constants.TOTAL_FINGER_LIST[fingerNumber] + " finger selected";
            SelectedFingerTextColor = (Color)Application.Current.Resources["SelectionColor"];
            switch (fingerNumber)
            {
                // Indices 0–4 are the right thumb, index, middle, ring and little fingers, and 5–9
                // are the left thumb, index, middle, ring and little fingers. ShowDoneFinger uses
                // the same mapping.
                case 0:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = true;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
                case 1:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = true;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
                case 2:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = true;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
                case 3:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = true;
                    IsRightLittleVisible = false;
                    break;
                case 4:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = true;
                    break;
                case 5:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = true;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
                case 6:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = true;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
                case 7:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = true;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;

                    break;
                case 8:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = true;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;

                    break;
                case 9:
                    IsLeftLittleVisible = true;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;

                    break;
                default:
                    IsLeftLittleVisible = false;
                    IsLeftRingVisible = false;
                    IsLeftMiddleVisible = false;
                    IsLeftIndexVisible = false;
                    IsLeftThumbVisible = false;

                    IsRightThumbVisible = false;
                    IsRightIndexVisible = false;
                    IsRightMiddleVisible = false;
                    IsRightRingVisible = false;
                    IsRightLittleVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Clears every done mark first, then marks each index that is not -1, so at most two
        /// fingers show as done. A -1 means that slot is empty.
        /// </summary>
        private void ShowDoneFingerSelection(int firstFingerNumber, int secondFingerNumber)
        {
            IsLeftLittleDoneVisible = false;
            IsLeftRingDoneVisible = false;
            IsLeftMiddleDoneVisible = false;
            IsLeftIndexDoneVisible = false;
            IsLeftThumbDoneVisible = false;

            IsRightThumbDoneVisible = false;
            IsRightIndexDoneVisible = false;
            IsRightMiddleDoneVisible = false;
            IsRightRingDoneVisible = false;
            IsRightLittleDoneVisible = false;

            if (firstFingerNumber > -1)
            {
                ShowDoneFinger(firstFingerNumber);
            }

            if (secondFingerNumber > -1)
            {
                ShowDoneFinger(secondFingerNumber);
            }
        }

        /// <summary>
        /// Sets one done flag without clearing the others, so two calls can mark two fingers. An
        /// index outside 0–9 takes the default branch, which clears every done flag, including one
        /// set by an earlier call.
        /// </summary>
        private void ShowDoneFinger(int finger)
        {
            switch (finger)
            {
                case 0:
                    IsRightThumbDoneVisible = true;
                    break;
                case 1:
                    IsRightIndexDoneVisible = true;
                    break;
                case 2:
                    IsRightMiddleDoneVisible = true;
                    break;
                case 3:
                    IsRightRingDoneVisible = true;
                    break;
                case 4:
                    IsRightLittleDoneVisible = true;
                    break;
                case 5:
                    IsLeftThumbDoneVisible = true;
                    break;
                case 6:
                    IsLeftIndexDoneVisible = true;
                    break;
                case 7:
                    IsLeftMiddleDoneVisible = true;
                    break;
                case 8:
                    IsLeftRingDoneVisible = true;
                    break;
                case 9:
                    IsLeftLittleDoneVisible = true;
                    break;
                default:
                    IsLeftLittleDoneVisible = false;
                    IsLeftRingDoneVisible = false;
                    IsLeftMiddleDoneVisible = false;
                    IsLeftIndexDoneVisible = false;
                    IsLeftThumbDoneVisible = false;

                    IsRightThumbDoneVisible = false;
                    IsRightIndexDoneVisible = false;
                    IsRightMiddleDoneVisible = false;
                    IsRightRingDoneVisible = false;
                    IsRightLittleDoneVisible = false;
                    break;
            }
        }
    }
}
