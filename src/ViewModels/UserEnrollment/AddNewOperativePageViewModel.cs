/*
 * Drives both the first enrolment step and the edit screen for an operative's name, mobile number,
 * mobile country and email address. InitializeAsync loads the active countries, reads the
 * location's verification switch, and fills the fields from UserEnrolmentRepository or its card
 * model. It then loads the stored verification statuses and the client's credit. Each field setter
 * re-runs validation and the verify-button checks, and each status setter recolours its label, so
 * the screen state is recomputed from the current values. The verify buttons only set a flag and a
 * Pending status. In edit mode NextClicked saves the changes and sends the flagged requests
 * through IRestService; otherwise it copies the data into the repository and moves to the next
 * enrolment page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Syrovex.Core;
using Syrovex.Helper;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;

using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// The view model exposes bindable properties through SetProperty and is initialised
    /// asynchronously through IInitializeAsync, so nothing that depends on the database runs in the
    /// constructor.
    /// </summary>
    public class AddNewOperativePageViewModel : CommonViewModel, IInitializeAsync
    {
        /// <summary>
        /// Shared enrolment state. It is read for the existing values in edit mode and written by
        /// setDataToRepository when a new enrolment moves on.
        /// </summary>
        UserEnrolmentRepository _userRepository;
        /// <summary>
        /// This is set by GetClientCreditLimits. It is false until that lookup finishes, and it
        /// stays false if the lookup fails, which blocks the mobile verification request in
        /// NextClicked.
        /// </summary>
        public bool IsClientCreditNotExceeded { get; set; }

        private IRestService restService;
        /// <summary>
        /// These flags are set only by the verify-button handlers after the user confirms.
        /// NextClicked reads them to decide which requests to send, and setDataToRepository copies
        /// them into the repository for a new enrolment.
        /// </summary>
        private bool isToSendEmailApi = false;
        private bool isToSendMobileApi = false;
        private string _firstName;
        private string _lastName;
        private string _mobile;
        private string _emailAddress;
        private string _mobileCountryId;
        /// <summary>
        /// These start as empty strings, so the status labels have no text until the constructor or
        /// GetUserVerificationData assigns a status through the property setters.
        /// </summary>
        private string _errorText = "";

        private bool _isErrorVisible;
        public bool _isNameEntryEnabled;
        private ObservableCollection<AddressModel> _countryList = new ObservableCollection<AddressModel>();
        public bool _isPickerVisible;
        private MifareClassicCardModel _mifareCard;
        /// <summary>
        /// These hold the stored status rows loaded by GetUserVerificationData.
        /// CheckFieldsForMobileVerification and CheckFieldsForEmailVerification use them to restore
        /// the status when the user puts back the original value.
        /// </summary>
        public UserEmailMobileVerificationStatusModel emailVerificationStatus { get; set; }
        public UserEmailMobileVerificationStatusModel mobileVerificationStatus { get; set; }
        /// <summary>
        /// This is the location's single switch for both mobile and email verification. It is read
        /// in SetMobileNumberVisibility and gates both verify buttons.
        /// </summary>
        private bool IsAllowMobileVerification;
        private string _allowedVerificationMobileStatus = "";
        private string _allowedVerificationEmailStatus = "";
        public AddressModel _pickerSelectedItem;
        public bool _isVerifyMobileNumberVisible;
        public bool _isVerifyEmailButtonVisible;
        public bool _isVerifyEmailEnabled;
        public bool _isVerifyMobileNumberEnabled;
        private Color _allowedVerificationEmailColor;
        private Color _allowedVerificationMobileColor;
        /// <summary>
        /// The verify buttons start grey, which matches the disabled state that
        /// EnableDisableVerifyButton applies.
        /// </summary>
        private Color _verifyMobileButtonTextColor = (Color)Application.Current.Resources["GrayColor"];
        private Color _verifyEmailButtonTextColor = (Color)Application.Current.Resources["GrayColor"];
        public bool _isMobileVerificationStatusVisible = false;
        public bool _isEmailVerificationStatusVisible = false;
        /// <summary>
        /// These are grid column and span positions for the verify status labels. Setting a column
        /// recomputes its span in the column setters below.
        /// </summary>
        public int _verifyMobileColumn = 1;
        public int _verifyEmailColumn = 1;
        public int _verifyEmailColumnSpan = 1;
        public int _verifyMobileColumnSpan = 1;

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // Each name change re-evaluates the Next button, so validation errors appear while
                // the user types.
                SetProperty(ref _firstName, value, nameof(FirstName));
                CheckForAllRequiredFieldsEntered();
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                SetProperty(ref _lastName, value, nameof(LastName));
                CheckForAllRequiredFieldsEntered();
            }
        }

        public string Mobile
        {
            get { return _mobile; }
            set
            {
                // A mobile change can alter three things: whether the form is valid, whether the
                // number still matches the verified one (which resets it to Unverified in edit
                // mode), and whether the status label should show.
                SetProperty(ref _mobile, value, nameof(Mobile));
                CheckForAllRequiredFieldsEntered();
                CheckFieldsForMobileVerification();
                CheckVerificationStatus();
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                SetProperty(ref _emailAddress, value, nameof(EmailAddress));
                CheckForAllRequiredFieldsEntered();
                // The email verify button follows CheckFieldsForEmailVerification directly here,
                // because that method, unlike the mobile one, does not toggle the button itself.
                if(CheckFieldsForEmailVerification())
                {
                    EnableDisableVerifyButton(2, true);
                }
                else
                {
                    EnableDisableVerifyButton(2, false);
                }
                
                CheckVerificationStatus();
            }
        }

        public string MobileCountryId
        {
            get { return _mobileCountryId; }
            set => SetProperty(ref _mobileCountryId, value, nameof(MobileCountryId));
        }

        public string ErrorText
        {
            get { return _errorText; }
            set => SetProperty(ref _errorText, value, nameof(ErrorText));
        }

        public bool IsErrorVisible
        {
            get { return _isErrorVisible; }
            set => SetProperty(ref _isErrorVisible, value, nameof(IsErrorVisible));
        }

        public bool IsNameEntryEnabled
        {
            get { return _isNameEntryEnabled; }
            set => SetProperty(ref _isNameEntryEnabled, value, nameof(IsNameEntryEnabled));
        }

        public bool IsPickerVisible
        {
            get { return _isPickerVisible; }
            set => SetProperty(ref _isPickerVisible, value, nameof(IsPickerVisible));
        }

        public MifareClassicCardModel MifareCard
        {
            get => _mifareCard;
            private set => SetProperty(ref _mifareCard, value, nameof(MifareCard));
        }

        public ObservableCollection<AddressModel> CountryList
        {
            get { return _countryList; }
            set => SetProperty(ref _countryList, value, nameof(CountryList));
        }

        public AddressModel PickerSelectedItem
        {
            get => _pickerSelectedItem;
            set
            {
                // Clearing the selection with null skips every follow-up step, so MobileCountryId
                // keeps the previously selected country id.
                SetProperty(ref _pickerSelectedItem, value, nameof(PickerSelectedItem));
                if (PickerSelectedItem != null)
                {
                    // The id is stored as a string so it can be compared with the repository's
                    // MobileCountryId in UpdateUserInfo and CheckFieldsForMobileVerification.
                    MobileCountryId = PickerSelectedItem.country_id.ToString();
                    CheckForAllRequiredFieldsEntered();
                    CheckFieldsForMobileVerification();
                    CheckVerificationStatus();
                }
            }
        }

        public bool IsVerifyMobileNumberVisible
        {
            get { return _isVerifyMobileNumberVisible; }
            set => SetProperty(ref _isVerifyMobileNumberVisible, value, nameof(IsVerifyMobileNumberVisible));
        }

        public bool IsVerifyEmailButtonVisible
        {
            get { return _isVerifyEmailButtonVisible; }
            set => SetProperty(ref _isVerifyEmailButtonVisible, value, nameof(IsVerifyEmailButtonVisible));
        }

        public bool IsVerifyEmailEnabled
        {
            get { return _isVerifyEmailEnabled; }
            set => SetProperty(ref _isVerifyEmailEnabled, value, nameof(IsVerifyEmailEnabled));
        }

        public bool IsVerifyMobileNumberEnabled
        {
            get { return _isVerifyMobileNumberEnabled; }
            set => SetProperty(ref _isVerifyMobileNumberEnabled, value, nameof(IsVerifyMobileNumberEnabled));
        }

        public string AllowedVerificationMobileStatus
        {
            get { return _allowedVerificationMobileStatus; }
            set
            {
                SetProperty(ref _allowedVerificationMobileStatus, value, nameof(AllowedVerificationMobileStatus));
                // Each assignment recolours the label and toggles the mobile verify button through
                // SetMobileVerificationStatusColor. That method can assign this property again,
                // which re-enters this setter once.
                SetMobileVerificationStatusColor();
            }
        }

        public string AllowedVerificationEmailStatus
        {
            get { return _allowedVerificationEmailStatus; }
            set
            {
                SetProperty(ref _allowedVerificationEmailStatus, value, nameof(AllowedVerificationEmailStatus));
                // This follows the same pattern as the mobile status: the colour, button state and
                // column are derived from the new text in SetEmailVerificationStatusColor.
                SetEmailVerificationStatusColor();
            }
        }

        public Color AllowedVerificationEmailColor
        {
            get { return _allowedVerificationEmailColor; }
            set
            {

                SetProperty(ref _allowedVerificationEmailColor, value, nameof(AllowedVerificationEmailColor));
            }
        }
        public Color AllowedVerificationMobileColor
        {
            get { return _allowedVerificationMobileColor; }
            set
            {
                SetProperty(ref _allowedVerificationMobileColor, value, nameof(AllowedVerificationMobileColor));
            }
        }
        public Color VerifyMobileButtonTextColor
        {
            get { return _verifyMobileButtonTextColor; }
            set
            {
                SetProperty(ref _verifyMobileButtonTextColor, value, nameof(VerifyMobileButtonTextColor));
            }
        }
        public Color VerifyEmailButtonTextColor
        {
            get { return _verifyEmailButtonTextColor; }
            set
            {
                SetProperty(ref _verifyEmailButtonTextColor, value, nameof(VerifyEmailButtonTextColor));
            }
        }

        public bool IsMobileVerificationStatusVisible
        {
            get { return _isMobileVerificationStatusVisible; }
            set
            {
                SetProperty(ref _isMobileVerificationStatusVisible, value, nameof(IsMobileVerificationStatusVisible));
            }
        }
        public bool IsEmailVerificationStatusVisible
        {
            get { return _isEmailVerificationStatusVisible; }
            set
            {
                SetProperty(ref _isEmailVerificationStatusVisible, value, nameof(IsEmailVerificationStatusVisible));
            }
        }
        public int VerifyMobileColumn
        {
            get { return _verifyMobileColumn; }
            set
            {
                SetProperty(ref _verifyMobileColumn, value, nameof(VerifyMobileColumn));
                // The span is updated on the main thread after the column is set. Column 0
                // (verified) gives span 3 so the longer "Verified via link on ..." text can use
                // the whole row; any other column gives span 2.
                Device.BeginInvokeOnMainThread(() => {
                    if (VerifyMobileColumn == 0)
                    {
                        VerifyMobileColumnSpan = 3;
                    }
                    else
                    {
                        VerifyMobileColumnSpan = 2;
                    }

                });

            }
        }
        
        public int VerifyEmailColumn
        {
            get { return _verifyEmailColumn; }
            set
            {
                SetProperty(ref _verifyEmailColumn, value, nameof(VerifyEmailColumn));
                // For email, column 0 gives span 2 and any other column gives span 1. The values
                // are one smaller than the mobile ones, which matches the different number of grid
                // columns each row uses.
                Device.BeginInvokeOnMainThread(() => {
                    if (VerifyEmailColumn == 0)
                    {
                        VerifyEmailColumnSpan = 2;
                    }
                    else
                    {
                        VerifyEmailColumnSpan = 1;
                    }
                });

            }
        }

        public int VerifyEmailColumnSpan
        {
            get { return _verifyEmailColumnSpan; }
            set
            {
                SetProperty(ref _verifyEmailColumnSpan, value, nameof(VerifyEmailColumnSpan));
            }
        }


        public int VerifyMobileColumnSpan
        {
            get { return _verifyMobileColumnSpan; }
            set
            {
                SetProperty(ref _verifyMobileColumnSpan, value, nameof(VerifyMobileColumnSpan));
            }
        }
        public DelegateCommand EmailVerificationClickedCommand { get; set; }
        public DelegateCommand MobileVerificationClickedCommand { get; set; }

        /// <summary>
        /// The constructor only sets up services and defaults. Database-backed work is deferred to
        /// InitializeAsync.
        /// </summary>
        public AddNewOperativePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IFingerprintCaptureService fingerprintCaptureService)
        {
            Initialize(navigationService, pageDialogService);
            _userRepository = UserEnrolmentRepository.GetInstance();
            restService = new RestService();
            IsDataNotReady = false;
            isToSendEmailApi = false;
            isToSendMobileApi = false;
            // A repository with no tokens is treated as a fresh capture, so the fingerprint
            // service's stored finger positions are cleared.
            int tokenCount = _userRepository.TokenCount;
            bool IsFingerAvailableInDBNotInSensor = _userRepository.IsFingerAvailableInDBNotInSensor;
            int fPos1 = fingerprintCaptureService.GetFingerPosition1();
            int fPos2 = fingerprintCaptureService.GetFingerPosition2();
            if (tokenCount == 0)
            {
                fingerprintCaptureService.ResetFingerPosition1();
                fingerprintCaptureService.ResetFingerPosition2();
            }
            // In edit mode the subtitle names the operative, and the verification statuses are
            // left for GetUserVerificationData to load. A new enrolment starts both statuses as
            // Unverified, which also turns the labels red through the status setters.
            if (_userRepository.IsEditModeActive)
            {
                SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
            }
            else
            {
                SubTitle = "Step 1 - Your Name";
                AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
            }
            EmailVerificationClickedCommand = new DelegateCommand(EmailVerificationClickedCommandEvent);
            MobileVerificationClickedCommand = new DelegateCommand(MobileVerificationClickedCommandEvent);
        }

        /// <summary>
        /// This loads the countries for the picker, keeps only active ones, and sorts them by name.
        /// The selection is then restored from the repository's saved country id, or falls back to
        /// the first country flagged as default.
        /// </summary>
        private async Task GetCountries()
        {
            List<AddressModel> orderedCountries = await _database.GetAllAddresCountries();
            if (orderedCountries != null) {
                orderedCountries = orderedCountries.Where(x => x.is_active).OrderBy(x => x.country_name).ToList();
                CountryList = new ObservableCollection<AddressModel>(orderedCountries);

                if (!String.IsNullOrEmpty(_userRepository.MobileCountryId))
                {
                    // Setting PickerSelectedItem runs its setter, which copies the id into
                    // MobileCountryId and re-runs the validation and verification checks.
                    PickerSelectedItem = CountryList.FirstOrDefault(x => x.country_id == Convert.ToInt64(_userRepository.MobileCountryId));
                }
                else
                {
                    PickerSelectedItem = CountryList.Where(x => x.is_default == true).FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// This is async void and InitializeAsync does not await it. The status labels may
        /// therefore be filled in after the button text and the credit lookup have already run.
        /// Exceptions are caught and written to the console.
        /// </summary>
        private async void GetUserVerificationData()
        {
            try
            {
                // A UserID of -1 marks an enrolment that is not yet saved (see
                // setDataToRepository), so it has no stored statuses to load.
                if (_userRepository != null && _userRepository.UserID != -1)
                {
                    // A status id of null or 0 counts as no status, and so does an empty email
                    // field. All of these lead to Unverified.
                    if (!string.IsNullOrEmpty(EmailAddress) && _userRepository.email_verification_status_id != null && _userRepository.email_verification_status_id != 0)
                    {
                        emailVerificationStatus = await _database.GetUsersForMobileAndEmailVerificationsStatus((int)_userRepository.email_verification_status_id);
                        if (emailVerificationStatus != null)
                        {
                            // Only the three status names shown are mapped. Any other status_name
                            // leaves AllowedVerificationEmailStatus unchanged. The stored name
                            // "Verified via link" is translated to the Verified enum text, which
                            // SetEmailVerificationStatusColor then expands with the verified date.
                            if (emailVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                            {
                                AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                            }
                            else if (emailVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                            {
                                AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                            }
                            else if (emailVerificationStatus.status_name == "Verified via link")
                            {
                                AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Verified.ToString();
                            }
                        }
                        else
                        {
                            AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();

                        }
                    }
                    else
                    {
                        AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                    }
                    // The mobile status is mapped the same way as the email status, using the
                    // mobile status id and the Mobile field.
                    if (!string.IsNullOrEmpty(Mobile) && _userRepository.mobile_verification_status_id != null && _userRepository.mobile_verification_status_id != 0)
                    {
                        mobileVerificationStatus = await _database.GetUsersForMobileAndEmailVerificationsStatus((int)_userRepository.mobile_verification_status_id);
                        if (mobileVerificationStatus != null)
                        {
                            if (mobileVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                            {
                                AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                            }
                            else if (mobileVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                            {
                                AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();

                            }
                            else if (mobileVerificationStatus.status_name == "Verified via link")
                            {
                                AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Verified.ToString();
                            }
                        }
                        else
                        {
                            AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                        }
                        
                    }
                    else
                    {
                        AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                    }
                    // The labels are re-evaluated once both statuses are known, then the buttons
                    // are recomputed for edit mode and connectivity.
                    CheckVerificationStatus();
                    await CheckStatusForVerifyButton();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception at the" + ex.Message);
            }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Validation is re-run when the page becomes active again, so the Next button reflects
            // the current field values.
            CheckForAllRequiredFieldsEntered();
        }

        public void CheckForAllRequiredFieldsEntered()
        {
            if (CheckForValidation())
                IsNextButtonEnable = true;
            else
                IsNextButtonEnable = false;
        }

        /// <summary>
        /// This reads the location's verification switch and shows or hides both verify buttons and
        /// the country picker to match. The switch is converted to a 16-bit integer and then to a
        /// bool, so 0 gives false and any non-zero value gives true.
        /// </summary>
        private async Task SetMobileNumberVisibility()
        {
            try
            {
                IsAllowMobileVerification = Convert.ToBoolean(Convert.ToInt16(AppSettingsRepository.GetInstance().LocationDetails.is_allow_email_mobile_verification));
                if (IsAllowMobileVerification)
                {
                    IsVerifyMobileNumberVisible = true;
                    IsVerifyEmailButtonVisible = true;
                    IsPickerVisible = true;
                }
                else
                {
                    IsVerifyMobileNumberVisible = false;
                    IsVerifyEmailButtonVisible = false;
                    IsPickerVisible = false;
                }
                await CheckStatusForVerifyButton();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception at the" + ex.Message);
            }
        }
        /// <summary>
        /// The verify buttons are enabled here only in edit mode. The mobile button also needs
        /// verification allowed and a country whose is_verification is set. Both buttons need an
        /// Unverified status. When the device is offline, both buttons are disabled. Exceptions are
        /// swallowed.
        /// </summary>
        public async Task CheckStatusForVerifyButton()
        {
            try
            {
                if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    if (IsAllowMobileVerification && AllowedVerificationMobileStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString() && _userRepository.IsEditModeActive && PickerSelectedItem != null && PickerSelectedItem.is_verification)
                    {
                        EnableDisableVerifyButton(1, true);
                    }
                    else
                    {
                        EnableDisableVerifyButton(1, false);
                    }

                    
                    if (AllowedVerificationEmailStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString() && _userRepository.IsEditModeActive)
                    {
                        EnableDisableVerifyButton(2, true);
                    }
                    else
                    {
                        EnableDisableVerifyButton(2, false);
                    }
                }
                else
                {
                    EnableDisableVerifyButton(1, false);
                    EnableDisableVerifyButton(2, false);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// A status label is shown only when its field has text and either its verify button is
        /// visible or it is already verified (green). An empty email or mobile always hides its
        /// label.
        /// </summary>
        public void CheckVerificationStatus()
        {
            if ((IsVerifyEmailButtonVisible || AllowedVerificationEmailColor == Color.Green) && !string.IsNullOrEmpty(EmailAddress))
            {
                IsEmailVerificationStatusVisible = true;
            }
            else
            {
                IsEmailVerificationStatusVisible = false;
            }
            if ((IsVerifyMobileNumberVisible || AllowedVerificationMobileColor == Color.Green) && !string.IsNullOrEmpty(Mobile))
            {
                IsMobileVerificationStatusVisible = true;
            }
            else
            {
                IsMobileVerificationStatusVisible = false;
            }
        }

        /// <summary>
        /// This is async void, so exceptions end in the empty catch. The Next button is disabled
        /// first so the action cannot be started twice while it runs. It is not re-enabled here; a
        /// later field change or navigation back re-enables it through
        /// CheckForAllRequiredFieldsEntered.
        /// </summary>
        public override async void NextClicked()
        {
            try
            {
                IsNextButtonEnable = false;
                if (CheckForValidation())
                {
                    if (_userRepository.IsEditModeActive)
                    {
                        // In edit mode the changed fields are written first. Any verification
                        // request is then sent for the values just saved, and the page returns to
                        // the previous screen.
                        await UpdateUserInfo();
                        IsDataNotReady = true;
                        IsLoading = true;
                        // The mobile request is sent only if the user confirmed it with the verify
                        // button, the device is online, and the client still has credit. Otherwise
                        // the user sees an explanation.
                        if (isToSendMobileApi && DeviceInfoHelper.GetInstance.IsDeviceConnected)
                        {
                            if (IsClientCreditNotExceeded)
                            {
                                // The country code and client id come from the selected country.
                                // The email request below takes its client id from local storage
                                // instead.
                                MobileVerificationRequestModel requestModel = new MobileVerificationRequestModel()
                                {
                                    country_code = PickerSelectedItem.country_code_alpha2,
                                    mobile_number = Mobile,
                                    client_id = PickerSelectedItem.client_id.ToString()
                                };

                                // One temporary GUID is created on demand and kept on the
                                // repository. When both requests are sent, they carry the same
                                // user_guid.
                                if (String.IsNullOrEmpty(_userRepository.temp_user_guid))
                                {
                                    _userRepository.temp_user_guid = Guid.NewGuid().ToString();
                                }
                                requestModel.user_guid = _userRepository.temp_user_guid;
                                requestModel.first_name = FirstName;
                                EmailMobileVerificationResponseModel mobileResult = await restService.VerificationForMobile(requestModel);
                                if (mobileResult != null)
                                {
                                    // A failed result shows its error text when present and
                                    // otherwise its message. A null result, meaning no usable
                                    // response came back, gets a generic alert.
                                    if (!mobileResult.isSuccess)
                                    {
                                        if(mobileResult.error != null)
                                        {
                                            await _pageDialogService.DisplayAlertAsync("Alert", mobileResult.error, "Ok");
                                        }
                                        else
                                        {
                                            await _pageDialogService.DisplayAlertAsync("Alert", mobileResult.message, "Ok");
                                        }
                                    }
                                }
                                else
                                {
                                    await _pageDialogService.DisplayAlertAsync("Alert", "An error occurred. Please try again.", "Ok");
                                }
                            }
                            else
                            {
                                await _pageDialogService.DisplayAlertAsync("Alert", "There are no remaining credits on the account to verify the mobile number. Please contact your system administrator.", "Ok");
                            }
                        }
                        if (isToSendEmailApi && DeviceInfoHelper.GetInstance.IsDeviceConnected)
                        {
                            EmailVerificationRequestModel requestModel = new EmailVerificationRequestModel()
                            {
                                email = EmailAddress,
                                client_id = LocalPropertiesStorage.GetClientId().ToString()
                            };

                            if (String.IsNullOrEmpty(_userRepository.temp_user_guid))
                            {
                                _userRepository.temp_user_guid = Guid.NewGuid().ToString();
                            }
                            requestModel.user_guid = _userRepository.temp_user_guid;
                            requestModel.first_name = FirstName;
                            EmailMobileVerificationResponseModel emailResult = await restService.VerificationForEmail(requestModel);
                            // The loading state is cleared once the email call returns, before any
                            // alert is shown. It is cleared again after navigation for the paths
                            // that skip this block.
                            IsLoading = false;
                            IsDataNotReady = false;
                            if (emailResult != null)
                            {
                                if (!emailResult.isSuccess)
                                {
                                    if (emailResult.error != null)
                                    {
                                        await _pageDialogService.DisplayAlertAsync("Alert", emailResult.error, "Ok");
                                    }
                                    else
                                    {
                                        await _pageDialogService.DisplayAlertAsync("Alert", emailResult.message, "Ok");
                                    }
                                }
                            }
                            else
                            {
                                await _pageDialogService.DisplayAlertAsync("Alert", "An error occurred. Please try again.", "Ok");
                            }
                        }
                        await _navigationService.GoBackAsync();
                        IsDataNotReady = false;
                        IsLoading = false;
                    }
                    else
                    {
                        // For a new enrolment, the entered values move into the repository and the
                        // step counter is set. Worked example: sensor enrolment gives 7 steps,
                        // plus 1 with facial recognition enabled, so 8; manual enrolment gives 6,
                        // or 7 with facial recognition.
                        setDataToRepository();
                        _userRepository.CurrentStep = 1;
                        if (_userRepository.IsEnrolUsingSensorNotManual)
                        {
                            _userRepository.TotalSteps = 7;
                        }
                        else
                        {
                            _userRepository.TotalSteps = 6;
                        }
                        if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                        {
                            _userRepository.TotalSteps += 1;
                        }
                        await _navigationService.NavigateAsync("DataProtectionStatementPage?Page=Enrolment");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task UpdateUserInfo()
        {
            try
            {
                bool isUpdated = false;
                string query = "";
                // String.Equals treats null and an empty string as different, so clearing a field
                // that was null in the repository still counts as unchanged only if both values
                // are null.
                if (!String.Equals(_userRepository.Mobile, Mobile))
                {
                    query = query + " mobile = '" + EscapeSqlValue(Mobile) + "'";
                    isUpdated = true;
                }

                if (!String.Equals(_userRepository.Email, EmailAddress))
                {
                    if (isUpdated)
                    {
                        query += ", ";
                    }
                    query = query + " email = '" + EscapeSqlValue(EmailAddress) + "'";
                    isUpdated = true;
                }

                if (!String.Equals(_userRepository.MobileCountryId, MobileCountryId))
                {
                    if (isUpdated)
                    {
                        query += ", ";
                    }
                    query = query + " mobile_country_id = '" + EscapeSqlValue(MobileCountryId) + "'";
                    isUpdated = true;
                }

                if (isUpdated)
                {
                    // On success, the repository copies are updated so later comparisons (here and
                    // in CheckFieldsForMobileVerification and CheckFieldsForEmailVerification)
                    // treat the saved values as the originals. On failure, the user is sent back
                    // to the root page.
                    bool success = await _database.UpdateMobile(_userRepository.UserID, query);
                    if (success)
                    {
                        LocalPropertiesStorage.SaveIsDBHasChanges(true);
                        await _pageDialogService.DisplayAlertAsync("Message", "User Information has been saved successfully.", "Ok");
                        _userRepository.Email = EmailAddress;
                        _userRepository.MobileCountryId = MobileCountryId;
                        _userRepository.Mobile = Mobile;
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                        await _navigationService.GoBackToRootAsync();
                    }
                }
                else
                {
                    // The "nothing updated" message is suppressed when a verification request is
                    // about to be sent, because that request is itself a change the user asked
                    // for.
                    if (!isToSendEmailApi && !isToSendMobileApi)
                    {
                        await _pageDialogService.DisplayAlertAsync("Message", "No information has been updated.", "Ok");
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside the quoted SQL literals built by
        /// UpdateUserInfo; for example "O'Neil" becomes "O''Neil". Null passes through as null.
        /// </summary>
        private string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The form is valid when both names are filled in and at least one of mobile or email is
        /// present. The names must pass IsName, a non-empty email must pass IsEmail, and a
        /// non-empty mobile needs a selected country. The missing-field and missing-country cases
        /// return false without changing ErrorText or IsErrorVisible, so any earlier message stays
        /// on screen.
        /// </summary>
        private bool CheckForValidation()
        {
            if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && (!string.IsNullOrEmpty(Mobile) || !string.IsNullOrEmpty(EmailAddress)))
            {
                if (!IsName())
                {
                    ErrorText = "Name should contain only alphabetical characters.";
                    IsErrorVisible = true;
                    return false;
                }
                else if (!string.IsNullOrEmpty(EmailAddress) && !IsEmail())
                {
                    ErrorText = "Please enter a valid email address.";
                    IsErrorVisible = true;
                    return false;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Mobile) && PickerSelectedItem == null)
                        return false;
                    ErrorText = null;
                    IsErrorVisible = false;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        private bool IsEmail()
        {
            return Regex.IsMatch(EmailAddress,
                  @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                  @".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
        }
        /// <summary>
        /// Names may contain only ASCII letters, spaces and hyphens, so "Mary-Ann" passes and
        /// "O'Neil" fails. The only caller has already ensured both names are non-empty.
        /// </summary>
        private bool IsName()
        {
            return Regex.IsMatch(FirstName,
                 @"^[a-zA-Z -]*$") && Regex.IsMatch(LastName,
                 @"^[a-zA-Z -]*$");
        }
        /// <summary>
        /// In edit mode, changing the number or the country away from the saved values resets the
        /// status to Unverified. Restoring both values brings back the stored status. The mobile
        /// verify button is then enabled, and true is returned, only when a number is present,
        /// verification is allowed, the status is Unverified, and the selected country supports
        /// verification.
        /// </summary>
        public bool CheckFieldsForMobileVerification()
        {
            if (_userRepository != null && _userRepository.IsEditModeActive)
            {
                // The null-conditional operator means a missing selection compares as null, which
                // differs from any saved id and so resets the status.
                if (_userRepository.Mobile != Mobile || _userRepository.MobileCountryId != PickerSelectedItem?.country_id.ToString())
                {
                    AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                }
                else
                {
                    if (mobileVerificationStatus != null)
                    {
                        if (mobileVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                        {
                            AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                        }
                        else if (mobileVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                        {
                            AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();

                        }
                        else if (mobileVerificationStatus.status_name == "Verified via link")
                        {
                            AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Verified.ToString();
                        }
                    }
                    else
                    {
                        AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                    }
                }
            }
           if (!string.IsNullOrEmpty(Mobile) && IsAllowMobileVerification && AllowedVerificationMobileStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString() && PickerSelectedItem!=null && PickerSelectedItem.is_verification)
            {
                EnableDisableVerifyButton(1, true);
                return true;
            }
            else
            {
                EnableDisableVerifyButton(1, false);
                return false;
            }
        }
        /// <summary>
        /// This mirrors the mobile check but also requires a well-formed email. It does not toggle
        /// the button itself; the EmailAddress setter and the email click handler act on the
        /// returned value.
        /// </summary>
        public bool CheckFieldsForEmailVerification()
        {
            if (_userRepository != null && _userRepository.IsEditModeActive)
            {
                if (_userRepository.Email != EmailAddress)
                {
                    AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                }
                else
                {
                    if (emailVerificationStatus != null)
                    {
                        if (emailVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                        {
                            AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                        }
                        else if (emailVerificationStatus.status_name == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                        {
                            AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                        }
                        else if (emailVerificationStatus.status_name == "Verified via link")
                        {
                            AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Verified.ToString();
                        }
                    }
                    else
                    {
                        AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Unverified.ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(EmailAddress) && IsAllowMobileVerification  && IsEmail() && AllowedVerificationEmailStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// A UserID of -1 marks the operative as not yet saved. The verification flags travel with
        /// the repository so a later enrolment step can send the requests.
        /// </summary>
        private void setDataToRepository()
        {
            _userRepository.FirstName = FirstName;
            _userRepository.LastName = LastName;
            _userRepository.Mobile = Mobile;
            _userRepository.Email = EmailAddress;
            _userRepository.MobileCountryId = MobileCountryId;
            _userRepository.UserID = -1;
            _userRepository.IsSendEmailVerification = isToSendEmailApi;
            _userRepository.IsSendMobileVerification = isToSendMobileApi;
        }

        /// <summary>
        /// The order matters here. Countries must be loaded before SetMobile can select one, and
        /// the verification switch must be read before the field setters run their verify-button
        /// checks. The field setters then trigger validation and the status checks, and
        /// GetUserVerificationData starts without being awaited.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await GetCountries();
            await SetMobileNumberVisibility();
            await _database.GetVerficationServerURLAndAPIKey();
            CheckForAllRequiredFieldsEntered();
            SetFirstName();
            SetSecondName();
            SetMobile();
            SetEmail();
            GetUserVerificationData();
            // In edit mode the names are locked and the button saves instead of advancing. A new
            // enrolment exposes the repository's card model for display.
            if (_userRepository.IsEditModeActive)
            {
                NextButtonText = "Save";
                IsNameEntryEnabled = false;
            }
            else
            {
                NextButtonText = "Next";
                IsNameEntryEnabled = true;
                MifareCard = _userRepository.MifareCardModel;
            }
            await GetClientCreditLimits();
        }

        /// <summary>
        /// Credit counts as not exceeded when usage is at most the total. For example, usage 100
        /// with total 100 gives true, while 101 with total 100 gives false. A null client row or an
        /// exception leaves the flag false.
        /// </summary>
        private async Task GetClientCreditLimits()
        {
            try
            {
                IsClientCreditNotExceeded = false;
                ClientsModel getClientData = await _database.GetClientCreditLimits();
                if (getClientData != null)
                {
                    if (getClientData.credit_usage <= getClientData.total_credit)
                    {
                        IsClientCreditNotExceeded = true;
                    }
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// When the repository holds a card model, its data takes priority over the repository's
        /// own name fields. This method uses the card's Initial as the first name, and every value
        /// is passed through GetCaptilizedName.
        /// </summary>
        private void SetFirstName()
        {
            if (_userRepository.cardModel != null)
            {
                FirstName = CommonUtil.GetCaptilizedName(_userRepository.cardModel.Initial);
            }
            else
            {
                FirstName = CommonUtil.GetCaptilizedName(_userRepository.FirstName);
            }
        }

        /// <summary>
        /// Without a card, the last name is filled only in edit mode, so a new manual enrolment
        /// starts with an empty surname.
        /// </summary>
        private void SetSecondName()
        {
            if (_userRepository.cardModel != null)
            {
                LastName = CommonUtil.GetCaptilizedName(_userRepository.cardModel.Surname);
            }
            else
            {
                if (_userRepository.IsEditModeActive) LastName = CommonUtil.GetCaptilizedName(_userRepository.LastName);
            }
        }

        /// <summary>
        /// Unlike GetCountries, this treats a saved id of "0" as no country and falls back to the
        /// default. Selecting through the setter again also refreshes MobileCountryId and the
        /// checks.
        /// </summary>
        private void SetMobile()
        {
            if (CountryList.Any())
            {
                if (!String.IsNullOrEmpty(_userRepository.MobileCountryId) && _userRepository.MobileCountryId != "0")
                {
                    PickerSelectedItem = CountryList.Where(x => x.country_id == Convert.ToInt64(_userRepository.MobileCountryId)).FirstOrDefault();
                }
                else
                {
                    PickerSelectedItem = CountryList.Where(x => x.is_default == true).FirstOrDefault();
                }
            }
            // The mobile number is copied from the repository only when a card model exists or the
            // screen is in edit mode. Otherwise the field stays empty for a fresh manual
            // enrolment.
            if (_userRepository.cardModel != null)
            {
                Mobile = _userRepository.Mobile;
            }
            else
            {
                if (_userRepository.IsEditModeActive)
                {
                    Mobile = _userRepository.Mobile;
                }
            }
        }

        /// <summary>
        /// The email follows the same rule as the mobile number: it is filled from the repository
        /// only with a card model or in edit mode.
        /// </summary>
        private void SetEmail()
        {
            if (_userRepository.cardModel != null)
            {
                EmailAddress = _userRepository.Email;
            }
            else
            {
                if (_userRepository.IsEditModeActive)
                {
                    EmailAddress = _userRepository.Email;
                }
            }
        }

        /// <summary>
        /// Status text maps to colour: Unverified is red with the button enabled, Pending is orange
        /// with it disabled, and Verified is green with it disabled. Verified also moves the label
        /// to column 0 and replaces the text with "Verified via link on" plus the stored date. That
        /// new text matches none of these branches, so the re-entrant call does nothing and the
        /// button stays disabled. Empty text makes the label transparent.
        /// </summary>
        private void SetMobileVerificationStatusColor()
        {
            try
            {
                if (!string.IsNullOrEmpty(AllowedVerificationMobileStatus))
                {
                    if (AllowedVerificationMobileStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                    {
                        EnableDisableVerifyButton(1, true);
                        AllowedVerificationMobileColor = Color.Red;
                        VerifyMobileColumn = 1;
                    }
                    else if (AllowedVerificationMobileStatus == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                    {
                        EnableDisableVerifyButton(1, false);
                        AllowedVerificationMobileColor = Color.Orange;
                        VerifyMobileColumn = 1;
                    }
                    else if (AllowedVerificationMobileStatus == EnrollmentAllowedUserVerificationStatus.Verified.ToString())
                    {
                        AllowedVerificationMobileStatus = "Verified via link on " + Convert.ToDateTime(_userRepository.mobile_verified_date).ToString();
                        AllowedVerificationMobileColor = Color.Green;
                        EnableDisableVerifyButton(1, false);
                        VerifyMobileColumn = 0;
                    }
                }
                else
                {
                    AllowedVerificationMobileColor = Color.Transparent;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// This is the email counterpart of SetMobileVerificationStatusColor, with the same colour,
        /// button and column rules, using the email verified date.
        /// </summary>
        private void SetEmailVerificationStatusColor()
        {
            try
            {
                if (!string.IsNullOrEmpty(AllowedVerificationEmailStatus))
                {
                    if (AllowedVerificationEmailStatus == EnrollmentAllowedUserVerificationStatus.Unverified.ToString())
                    {
                        EnableDisableVerifyButton(2, true);
                        AllowedVerificationEmailColor = Color.Red;
                        VerifyEmailColumn = 1;
                    }
                    else if (AllowedVerificationEmailStatus == EnrollmentAllowedUserVerificationStatus.Pending.ToString())
                    {
                        EnableDisableVerifyButton(2, false);
                        AllowedVerificationEmailColor = Color.Orange;
                        VerifyEmailColumn = 1;
                    }
                    else if (AllowedVerificationEmailStatus == EnrollmentAllowedUserVerificationStatus.Verified.ToString())
                    {
                        AllowedVerificationEmailStatus = "Verified via link on " + Convert.ToDateTime(_userRepository.email_verified_date).ToString();
                        AllowedVerificationEmailColor = Color.Green;
                        EnableDisableVerifyButton(2, false);
                        VerifyEmailColumn = 0;
                    }
                }
                else
                    AllowedVerificationEmailColor = Color.Transparent;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// The eligibility check runs again before asking, and nothing is sent here. After the user
        /// confirms, the request is only flagged and the status is set to Pending. That turns the
        /// label orange and disables the button until NextClicked or a later enrolment step sends
        /// it.
        /// </summary>
        private async void MobileVerificationClickedCommandEvent()
        {
            try
            {
                if(CheckFieldsForMobileVerification())
                {
                    if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                    {
                        var result = await _pageDialogService.DisplayAlertAsync("Alert!", "Text Message will be sent to operative to verify their mobile number.", "Send", "Cancel");
                        if (result)
                        {
                            isToSendMobileApi = true;
                            AllowedVerificationMobileStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                        }
                    }
                }
               
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// This works like the mobile handler: it confirms, flags the email request for NextClicked
        /// or the repository, and marks the status Pending.
        /// </summary>
        private async void EmailVerificationClickedCommandEvent()
        {
            try
            {
                if (CheckFieldsForEmailVerification())
                {
                    if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                    {
                        var result = await _pageDialogService.DisplayAlertAsync("Alert!", "An email will be sent to the operative to verify their email address.", "Send", "Cancel");
                        if (result)
                        {
                            isToSendEmailApi = true;
                            AllowedVerificationEmailStatus = EnrollmentAllowedUserVerificationStatus.Pending.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A type of 1 selects the mobile button and 2 selects the email button; any other value
        /// changes nothing. The text colour is read from the application resources so that a
        /// disabled button looks grey.
        /// </summary>
        private void EnableDisableVerifyButton(int type,bool isEnable)
        {
            if (type == 1)
            {
                if(isEnable)
                {
                    IsVerifyMobileNumberEnabled = true;
                    VerifyMobileButtonTextColor = (Color)Application.Current.Resources["NormalTextColor"];
                }
                else
                {
                    IsVerifyMobileNumberEnabled = false;
                    VerifyMobileButtonTextColor = (Color)Application.Current.Resources["GrayColor"];
                }
            }
            else if (type == 2)
            {
                if (isEnable)
                {
                    IsVerifyEmailEnabled = true;
                    VerifyEmailButtonTextColor = (Color)Application.Current.Resources["NormalTextColor"];
                }
                else
                {
                    IsVerifyEmailEnabled = false;
                    VerifyEmailButtonTextColor = (Color)Application.Current.Resources["GrayColor"];
                }
            }
        }
    }
}
