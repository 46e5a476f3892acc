/*
 * Drives a passcode pad of up to seven digits that serves two kinds of check: a user's sign-in PIN
 * or token, and the admin PIN that opens management pages. NextButtonClicked routes on the page
 * the pad was opened from. Home looks a user up by PIN, while Sign in and Sign out compare against
 * the user already loaded in the sign-in repository. The remaining pages set an admin purpose and
 * then go through ActionForAdmin. Admin attempts share a persisted retry count: three wrong
 * entries lock the admin PIN in the device config table, and a configured delay in minutes lifts
 * the lock on a later attempt.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Enums;
using Syrovex.Utils;
using Syrovex.Services;
using Prism.Navigation;
using Xamarin.Forms;
using Prism.Services;
using Prism.Commands;
using Syrovex.ViewModels.Base;
using Syrovex.Database;

namespace Syrovex.ViewModels
{
    public class PinNumberInputViewViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Source page name that keys both the Next and Cancel switches; a value neither switch
        /// lists gets no action on Next and a return to root on Cancel.
        /// </summary>
        protected string _fromPageName;

        /// <summary>
        /// Upper bound on entered digits, enforced in NumberButtonClicked.
        /// </summary>
        private const int MaxLength = 7;
        private string _retryMessage = string.Empty;
        private string _inputPinNumber = string.Empty;
        private string _pinText = "Enter Passcode";
        /// <summary>
        /// Set by NextButtonClicked just before ActionForAdmin and read by GotoAdminNextPage to
        /// choose the destination page.
        /// </summary>
        private AdminAccessPinFor _adminAccessPinFor;
        private DatabaseManager _database;

        /// <summary>
        /// Both colours are looked up in the application resources on every get rather than being
        /// cached.
        /// </summary>
        public Color InactiveColour => (Color)Application.Current.Resources["GreyCircleColor"];

        public Color ActiveColour => (Color)Application.Current.Resources["SelectionColor"];

        public string RetryMessage
        {
            get => _retryMessage;
            set => SetProperty(ref _retryMessage, value); 
        }

        public void SetInputPinNumber(string value = "")
        {
            // Raises the change notice under PinLength rather than for the digits themselves, so
            // bindings on PinLength refresh whenever the entry changes.
            SetProperty(ref _inputPinNumber, value, nameof(PinLength));
        }

        public int PinLength => _inputPinNumber.Length;

        public string PinText
        {
            get => _pinText;
            set => SetProperty(ref _pinText, value); 
        }

        public DelegateCommand<string> NumberButtonCommand { get; set; }
        public DelegateCommand BackSpaceCommand { get; set; }

        public PinNumberInputViewViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IAppSettingsService appSettingsService)
            : base(navigationService, null, pageDialogService, null, appSettingsService)
        {
            _database = DatabaseManager.GetInstance();

            NumberButtonCommand = new DelegateCommand<string>(NumberButtonClicked);
            BackSpaceCommand = new DelegateCommand(BackSpaceClicked);
        }

        protected override async Task CancelButtonClicked()
        {
            // Evacuation and failed-report sources go back a single page; every other source,
            // including one not listed, returns to the root page.
            switch (_fromPageName)
            {
                case "EvacuationUserListPage":
                case "ManualUserSearchPage?Page=Evacuation":
                case "ManualUserSearchPage?Page=FailedReport":
                case "ManualUserSearchPage?Page=FailedReportVerify":
                case "EvacuationAllUserListPage":
                    await NavigateBack(null, false);
                    break;
                default:
                    await NavigateBackToRoot(null, false);
                    break;
            }
        }


        protected override async Task NextButtonClicked()
        {
            // An empty entry is rejected with an alert, and any non-empty entry is dispatched by
            // source page.
            if (_inputPinNumber.Length > 0)
            {
                switch (_fromPageName)
                {
                    case "Home":
                        await ActionFormHome();
                        break;
                    case "Sign in":
                        await ActionFormSignInOut(true);
                        break;
                    case "Sign out":
                        await ActionFormSignInOut(false);
                        break;
                    case "Settings":
                        _adminAccessPinFor = AdminAccessPinFor.AdminOptions;
                        await ActionForAdmin();
                        break;
                    case "Enrol":
                        _adminAccessPinFor = AdminAccessPinFor.Enrolment;
                        await ActionForAdmin();
                        break;
                    case "OnSite":
                        _adminAccessPinFor = AdminAccessPinFor.OnSite;
                        await ActionForAdmin();
                        break;
                    case "SignInDetails":
                        _adminAccessPinFor = AdminAccessPinFor.OnSiteDetails;
                        await ActionForAdmin();
                        break;
                    // The plain failed-report source and the failed-report search page share one
                    // admin purpose and so one destination.
                    case "FailedReport":
                    case "ManualUserSearchPage?Page=FailedReport":
                        _adminAccessPinFor = AdminAccessPinFor.FPFailedReport;
                        await ActionForAdmin();
                        break;
                    case "Identification":
                        _adminAccessPinFor = AdminAccessPinFor.SignInWithExpiredQualification;
                        await ActionForAdmin();
                        break;
                    case "EvacuationUserListPage":
                        _adminAccessPinFor = AdminAccessPinFor.Evacuation;
                        await ActionForAdmin();
                        break;
                    case "ManualUserSearchPage?Page=Evacuation":
                        _adminAccessPinFor = AdminAccessPinFor.EvacuationConfirmation;
                        await ActionForAdmin();
                        break;
                    case "ManualUserSearchPage?Page=FailedReportVerify":
                        _adminAccessPinFor = AdminAccessPinFor.FPFailedReportVerify;
                        await ActionForAdmin();
                        break;

                    case "EvacuationAllUserListPage":
                        _adminAccessPinFor = AdminAccessPinFor.EvacuationAllUsers;
                        await ActionForAdmin();
                        break;
                }


                // The entry is cleared after every dispatch, whatever its result and even for an
                // unlisted source, so the next attempt starts empty.
                SetInputPinNumber("");
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Alert", "Please enter valid pin", "OK");
            }
        }

        private async Task ActionForAdmin()
        {
            // While the PIN is locked and not yet due to unlock, nothing is checked, so attempts
            // during the lock neither count nor succeed.
            if (await IsAdminPinUnLocked())
            {
                var retryCount = LocalPropertiesStorage.GetSavedAdminPinRetryCount();
                // The count lives in local storage and so survives leaving the pad; only below 3
                // is the entered PIN compared with the database.
                if (retryCount < 3)
                {
                    var isCorrect = await _database.IsAdminPasswordCorrect(_inputPinNumber);
                    if (isCorrect)
                    {
                        // correct password
                        LocalPropertiesStorage.SaveAdminPinRetryCountReset();
                        // A correct PIN clears the count so that a later mistake starts again from
                        // three chances.
                        await GotoAdminNextPage();
                    }
                    else
                    {
                        // incorrect password
                        LocalPropertiesStorage.SaveAdminPinRetryCountIncrement();
                        // Traced: counts 0 and 1 become 1 and 2 and show a retry message; the
                        // third wrong entry reaches 3, applies the lock and returns to the root
                        // page whatever the lock call reports.
                        var count = LocalPropertiesStorage.GetSavedAdminPinRetryCount();
                        if (count == 3)
                        {
                            await ApplyPinLock();
                            await NavigateBackToRoot(null, false);
                        }
                        else
                        {
                            await ShowPinRetryMessage();
                        }
                    }
                }
            }
        }

        private Task ShowPinRetryMessage()
        {
            var retryCount = LocalPropertiesStorage.GetSavedAdminPinRetryCount();
            var message = "You have entered the wrong pin. Please provide the correct pin.";
            // A count of 1 reports two chances left and a count of 2 reports one; any other count
            // keeps the generic wording.
            switch (retryCount)
            {
                case 1:
                    message =
                        "You have entered the wrong pin. You have 2 more chances to try. Please provide the correct pin.";
                    break;
                case 2:
                    message = "You have entered the wrong pin. You have 1 last chance to try. Please provide the correct pin.";
                    break;
            }
            return PageDialogService.DisplayAlertAsync("Alert", message, "Ok");

        }

        private async Task<bool> IsAdminPinUnLocked()
        {
            // Both values come from the app settings singleton; a delay of zero or less means the
            // alert asks for an administrator instead of a wait.
            var isAdminPinLocked = AppSettingsRepository.GetInstance().AdminPinLocked;
            var autoUnlockDelayMinutes = AppSettingsRepository.GetInstance().AdminAutoUnlockDelay;
            if (isAdminPinLocked)
            {
                if (autoUnlockDelayMinutes > 0)
                {
                    var lastPinLockedTime = LocalPropertiesStorage.GetSavedLastAdminRetryDateTime();

                    if (!string.IsNullOrEmpty(lastPinLockedTime))
                    {
                        // Example: with a 15-minute delay and 12 minutes since the saved time,
                        // diff is 3 and the alert asks for a 3-minute wait; a diff of exactly 1
                        // drops the plural s.
                        var interval = AppDateTime.GetDateTimeMinutesDifferenceFromCurrent(lastPinLockedTime);
                        var diff = autoUnlockDelayMinutes - interval;
                        if (diff <= 0)
                        {
                            // Once the delay has passed the lock is lifted, and the caller
                            // proceeds only if that config update succeeded.
                            return await ApplyPinUnlock();
                        }
                        else
                        {
                            await PageDialogService.DisplayAlertAsync("Alert", $"Sorry the Admin PIN has been entered incorrectly 3 consecutive times, wait {diff} minute{(diff == 1 ? string.Empty : "s")} to unlock this", "Ok");

                        }
                    }
                    else
                    {
                        // With a locked PIN but no saved time, a time is saved now so the delay is
                        // measured from this attempt; the method still returns false without an
                        // alert.
                        LocalPropertiesStorage.SaveLastAdminRetryDateTime();
                    }
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync("Alert", "Sorry the Admin PIN has been entered incorrectly 3 consecutive times, ask your administrator to unlock this.", "Ok");
                }
            }
            else
            {
                return true;
            }

            // Every locked path that does not unlock ends here and reports false.
            return false;
        }

        private async Task<bool> ApplyPinLock()
        {
            // Saves the time that IsAdminPinUnLocked measures the delay from, and clears the count
            // so three fresh chances follow an unlock.
            LocalPropertiesStorage.SaveLastAdminRetryDateTime();
            LocalPropertiesStorage.SaveAdminPinRetryCountReset();
            await CommonUtil.UpdateDeviceLogesTable(2, "Admin Retry", "Admin retry count exceeded by " + 3);

            // The lock is persisted as the AdminPinLocked config value, and the local changes flag
            // is raised after the write whatever its outcome.
            var keyValues = new System.Collections.Generic.Dictionary<string, string> { { "AdminPinLocked", "1" } };
            var setPinLockedSuccessful = await _database.UpdateConfigSettingInDeviceTable(keyValues, true);
            LocalPropertiesStorage.SaveIsDBHasChanges(true);
            LocalPropertiesStorage.WriteInLocalLog($"Admin pin auto locked: {setPinLockedSuccessful}");
            if (setPinLockedSuccessful)
            {
                // After a successful write the lock check runs again, which, if the setting now
                // reads locked, shows the user how the lock can be lifted.
                return await IsAdminPinUnLocked();
            }
            await PageDialogService.DisplayAlertAsync("Alert", $"Unexpected Error Occurred", "Ok");

            return false;
        }

        private async Task<bool> ApplyPinUnlock()
        {
            // Mirrors ApplyPinLock by clearing the count, writing AdminPinLocked as 0 and raising
            // the changes flag; the write result becomes IsAdminPinUnLocked's answer.
            LocalPropertiesStorage.SaveAdminPinRetryCountReset();
            var keyValues = new System.Collections.Generic.Dictionary<string, string> { { "AdminPinLocked", "0" } };
            var setPinUnlockedSuccessful = await _database.UpdateConfigSettingInDeviceTable(keyValues, true);
            LocalPropertiesStorage.SaveIsDBHasChanges(true);
            LocalPropertiesStorage.WriteInLocalLog($"Admin pin auto unlocked: {setPinUnlockedSuccessful}");
            return setPinUnlockedSuccessful;
        }

        /// <summary>
        /// The condition is true when single-user mode is 1 or ManualSignin is 2 or 4; the entry
        /// must then equal the loaded user's ID as text (ID 1234 needs "1234"), and otherwise it
        /// must equal the stored token number.
        /// </summary>
        private async Task ActionFormSignInOut(bool isSignIn)
        {
            //any one is on (or) sign in single user & fullname as pin is on 
            if (!(AppSettingsRepository.GetInstance().IsSingleUserMode != 1
                && AppSettingsRepository.GetInstance().ManualSignin != 2)
                || AppSettingsRepository.GetInstance().ManualSignin == 4)
            {
                if (_inputPinNumber.Equals(SignInSignOutRepository.GetInstance().UserID.ToString() ?? ""))
                {
                    await GotoInOutNextPage(isSignIn);
                }
                else
                {
                    await InCorrectPinMessage();
                }
            }
            else
            {
                //Token number/Pin is On
                //Compare getting token from local
                if (_inputPinNumber.Equals(SignInSignOutRepository.GetInstance().TokenNumber))
                {
                    await GotoInOutNextPage(isSignIn);
                }
                else
                {
                    await InCorrectPinMessage();
                }
            }
        }

        private Task InCorrectPinMessage()
        {
            return PageDialogService.DisplayAlertAsync("Alert", "Please enter correct passcode.", "Ok");
        }

        private async Task ActionFormHome()
        {
            //Any one is on for Token
            //Show Token number onsite signin
            //signin - signout , token View in Pin input screen
            var list = await _database.GetManualUserByPin(_inputPinNumber);
            
            // When several users share the PIN only the first is used; a null or empty result
            // gives the no-match alert.
            if (list?.Count > 0)
            {
                var user = list[0];
                // An inactive user is refused and the pad is left through the cancel rules, which
                // for Home means returning to root.
                if (!user.is_active) {
                    await PageDialogService.DisplayAlertAsync("Alert", "Sorry for PIN token is disabled, please see site manager", "OK");
                    await CancelButtonClicked();
                    return;
                }
                
                // A negative supplier id is treated as a failed user lookup: it is logged and the
                // pad stays open for another try.
                if (user.supplier_id < 0) {
                    //Error getting user supplier
                    LocalPropertiesStorage.WriteInLocalLog("PIN: Error in getting User info userId=" + user.user_id + " supplierId=" + user.supplier_id);
                    await PageDialogService.DisplayAlertAsync("Alert", "Error Retrieving User Information. Please try again", "OK");
                    return;
                }
                
                // The user is loaded into the shared repository before navigating because
                // GotoInOutNextPage reads its UserID, and the user's own IsSignInItem picks the
                // direction.
                SignInSignOutRepository.GetInstance().SetData(user);
                await GotoInOutNextPage(user.IsSignInItem);
            }
            else
            {
                await PageDialogService.DisplayAlertAsync("Alert", "Sorry no matching PIN token found, please try again", "OK");
            }
        }


        private async Task GotoAdminNextPage()
        {
            // Maps each admin purpose to its destination, with most cases first setting the
            // repository flag for more sign-in list detail; OnSite only sets that flag and returns
            // to root, and the expired-qualification case hands on to the shared sign-in step.
            switch (_adminAccessPinFor)
            {
                case AdminAccessPinFor.AdminOptions:
                    UserEnrolmentRepository.GetInstance().IsAdminAccessToViewMoreUserDetails = true;
                    await NavigateToPage("AdminOptionsPage", null, false, false);
                    break;
                case AdminAccessPinFor.Enrolment:
                    UserEnrolmentRepository.GetInstance().IsAdminAccessToViewMoreUserDetails = true;
                    await NavigateToPage("SearchOperativePage", null, false, false);
                    break;
                case AdminAccessPinFor.OnSite:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;
                    await NavigateBackToRoot(null, false);
                    break;
                case AdminAccessPinFor.OnSiteDetails:
                    await NavigateToPage("SigninDetailPage", null, false, false);
                    break;
                case AdminAccessPinFor.FPFailedReport:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;

                    await NavigateToPage("ManualUserSearchPage?Page=FailedReport", null, false, false);
                    break;
                case AdminAccessPinFor.SignInWithExpiredQualification:
                    CommonUtil.SigninNextPage(NavigationService);
                    break;
                case AdminAccessPinFor.Evacuation:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;
                    await NavigateToPage("EvacuationUserListPage", null, false, false);
                    break;
                case AdminAccessPinFor.EvacuationConfirmation:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;
                    await NavigateToPage("ManualUserSearchPage?Page=Evacuation", null, false, false);
                    break;
                case AdminAccessPinFor.FPFailedReportVerify:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;
                    await NavigateToPage("ManualUserSearchPage?Page=FailedReportVerify", null, false, false);
                    break;

                case AdminAccessPinFor.EvacuationAllUsers:
                    AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = true;
                    await NavigateToPage("EvacuationAllUserListPage", null, false, false);
                    break;
            }
        }

        private async Task GotoInOutNextPage(bool isLogin)
        {
            // When facial recognition is off, the && short-circuits and the token lookup is never
            // run.
            var isFacialRecognition = AppSettingsRepository.GetInstance().IsFacialRecognition;
            var isbHaveWalletToken = isFacialRecognition &&
                await _database.IsUserHasToken(SignInSignOutRepository.GetInstance().UserID, (int)TokenTypeId.FacialRecognitionWallet);

            // With facial recognition on, a user without a facial wallet token is stopped and sent
            // back to root; every other case goes to the identification page.
            if (isFacialRecognition && !isbHaveWalletToken)
            {
                await PageDialogService.DisplayAlertAsync("Alert", "Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin", "OK");
                await NavigateBackToRoot(null, false);
                return;
            }

            await NavigateToPage("IdentificationPage", null, false, false);
        }

        private void BackSpaceClicked()
        {
            // Example: "123" becomes "12"; an empty entry is left alone, since Remove with index
            // -1 would throw.
            if (PinLength == 0)
            {
                return;
            }

            SetInputPinNumber(_inputPinNumber.Remove(_inputPinNumber.Length - 1));
        }

        private void NumberButtonClicked(string number)
        {
            // Digits past the seventh are ignored and replace nothing.
            if (PinLength >= MaxLength)
            {
                return;
            }
            SetInputPinNumber(_inputPinNumber + number);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Arriving from the face-recognition sign-in page hides the back button; the entry is
            // cleared on every arrival.
            if (parameters.TryGetValue("NavigatedFromPage", out string _fromPage))
            {
                if (_fromPage == "FaceRecognitionSignInOutPage")
                {
                    IsBackButtonVisible = false;
                }
            }
            base.OnNavigatedTo(parameters);
            SetInputPinNumber(String.Empty);
        }
    }

}
