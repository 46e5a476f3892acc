using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Handles the UI logic for when the DeviceRegistration page is shown, this also includes handling any of
    /// the use events/interactions with this page.
    /// </summary>
    public class DeviceRegistrationPageViewModel : LegacyBaseViewModel, ISyncProcessCallback
    {
        private RegistrationDetailsModel registrationDetailsModel = null;
        private bool _isSyncRunning = false;
        /// <summary>
        /// These values must match the command parameters bound to the page buttons.
        /// </summary>
        const string CHECK_REGISTRATION = "Check Registration";
        const string REGISTER = "Register";
        #region Fields
        int oldCodeLength = 0;
        private string _uniqueDeviceId;
        private bool _isRegisteredBefore = false;
        private ILocalLogsService _localLogsService;
        #endregion

        private IRestService restService;

        #region Public Properties
        /// <summary>
        /// Used for the Name entry box value of the page
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        /// <summary>
        /// The Name string value
        /// </summary>
        private string _name;

        /// <summary>
        /// Used for the Company entry box value of the page
        /// </summary>
        public string Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }
        /// <summary>
        /// The Company string value
        /// </summary>
        private string _company;

        /// <summary>
        /// Used for the Mobile entry box value of the page
        /// </summary>
        public string Mobile
        {
            get => _mobile;
            set => SetProperty(ref _mobile, value);
        }
        /// <summary>
        /// The Mobile string value
        /// </summary>
        private string _mobile;

        /// <summary>
        /// Used for the device serial number value for the page
        /// </summary>
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }
        /// <summary>
        /// The device serial number
        /// </summary>
        private string _serialNumber;

        public string PreRegisterCode
        {
            get => _preRegisterCode;
            set => SetProperty(ref _preRegisterCode, value);
        }
        private string _preRegisterCode;

        public string ClientId
        {
            get => _clientId;
            set => SetProperty(ref _clientId, value);
        }
        private string _clientId;

        public string RegMsg
        {
            get=> _regMsg;
            set => SetProperty(ref _regMsg, value);
        }
        private string _regMsg = "Thank you for registering the Syrovex application on this device. Your registration details have been successfully sent to Syrovex and you will be notified shortly when the registration is complete. For now you may close the application and when notified click on the 'Check Registration' button above.";

        /// <summary>
        /// Used for to show the page loading image while the background work is going
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        /// <summary>
        /// Used for to show the page loading image while the background work is going
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// Used for to check the register button enable status of the page
        /// </summary>
        public bool IsRegisterButtonEnable
        {
            get => _isRegisterButtonEnable;
            set => SetProperty(ref _isRegisterButtonEnable, value);
        }
        /// <summary>
        /// Used for to check the register button enable status of the page
        /// </summary>
        private bool _isRegisterButtonEnable = true;

        /// <summary>
        /// Used for to check the check registration button enable status of the page
        /// </summary>
        public bool IsCheckRegisterButtonEnable
        {
            get => _isCheckRegisterButtonEnable;
            set => SetProperty(ref _isCheckRegisterButtonEnable, value);
        }
        /// <summary>
        /// Used for to check the check registration button enable status of the page
        /// </summary>
        private bool _isCheckRegisterButtonEnable = false;

        /// <summary>
        /// Used for to check the pre register button enable status of the page
        /// </summary>
        public bool IsPreRegisterButtonEnable
        {
            get => _isPreRegisterButtonEnable;
            set => SetProperty(ref _isPreRegisterButtonEnable, value);
        }
        /// <summary>
        /// Used for to check the pre register button enable status of the page
        /// </summary>
        private bool _isPreRegisterButtonEnable = false;

        /// <summary>
        /// Used for to check the check registration button visibility status of the device
        /// </summary>
        public bool IsCheckRegisterButtonVisible
        {
            get => _isCheckRegisterButtonVisible;
            set => SetProperty(ref _isCheckRegisterButtonVisible, value);
        }
        /// <summary>
        /// Used for to check the check registration button visibility status of the device
        /// </summary>
        private bool _isCheckRegisterButtonVisible = false;


        /// <summary>
        /// Used for to check the Last register date visibility status of the registration page
        /// </summary>
        public bool IsLastRegisterDateVisible
        {
            get => _isLastRegisterDateVisible;
            set => SetProperty(ref _isLastRegisterDateVisible, value);
        }
        /// <summary>
        /// Used for to check the Last register date visibility status of the registration
        /// </summary>
        private bool _isLastRegisterDateVisible = false;

        /// <summary>
        /// Used for to check the message status of the registration page
        /// </summary>
        public bool IsShowMessage
        {
            get => _isShowMessage;
            set => SetProperty(ref _isShowMessage, value);
        }
        /// <summary>
        /// Used for to check the message status of the registration
        /// </summary>
        private bool _isShowMessage = false;

        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        public bool IsRegistrationTabActive
        {
            get => _isRegistrationTabActive;
            set => SetProperty(ref _isRegistrationTabActive, value);
        }
        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        private bool _isRegistrationTabActive = false;

        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        public bool IsPreRegistrationTabActive
        {
            get => _isPreRegistrationTabActive;
            set => SetProperty(ref _isPreRegistrationTabActive, value);
        }
        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        private bool _isPreRegistrationTabActive = true;

        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        public bool IsChangeScreenButtonEnable
        {
            get => _isChangeScreenButtonEnable;
            set => SetProperty(ref _isChangeScreenButtonEnable, value);
        }
        /// <summary>
        /// Used as a tab visibility status of the registration page
        /// </summary>
        private bool _isChangeScreenButtonEnable = true;


        /// <summary>
        /// Used for to check the last registration date status value of the register page
        /// </summary>
        public string LastRegistrationDate
        {
            get => _lastRegistrationDate;
            set => SetProperty(ref _lastRegistrationDate, value);
        }
        /// <summary>
        /// Used for to check the last registration date value of the register page
        /// </summary>
        private string _lastRegistrationDate;
        #endregion

        #region Commands
        /// <summary>
        /// Command used to start the registration process
        /// </summary>
        public DelegateCommand<string> RegisterCommand { get; set; }
        public DelegateCommand<string> TabTappedCommand { get; set; }
        public DelegateCommand PreRegisterCommand { get; set; }
        #endregion Commands

        public double PhoneButtonWidth
        {
            get => _phoneButtonWidth;
            set => SetProperty(ref _phoneButtonWidth, value);
        }
        private double _phoneButtonWidth;

        public DeviceRegistrationPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, ILocalLogsService localLogsService)
        {
            _database = DatabaseManager.GetInstance();
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _localLogsService = localLogsService;

            restService = new RestService();
            SerialNumber = DeviceInfoHelper.GetInstance.IMEINumber;

            //register here the commands available for the appropriate buttons for the page
            RegisterCommand = new DelegateCommand<string>(RegistrationClicked);
            // These can-execute checks read the enable flags that the handlers toggle while work
            // is running.
            TabTappedCommand = new DelegateCommand<string>(ScreenChanged, _ => IsChangeScreenButtonEnable);
            PreRegisterCommand = new DelegateCommand(PreRegistrationClicked, () => IsPreRegisterButtonEnable).ObservesProperty(() => IsPreRegisterButtonEnable);
            // Two buttons share the screen width with margins. For example, a width of 400 gives
            // 400 / 2 - 40 = 160.
            PhoneButtonWidth = DeviceInfoHelper.GetInstance.DisplayScreenWidth / 2 - 40;
            RxPreRegisterCodeEvent();
        }

        void ScreenChanged(string tabName)
        {
            // Any value other than REGISTER selects the pre-registration tab.
            if (REGISTER.Equals(tabName))
            {
                IsRegistrationTabActive = true;
                IsPreRegistrationTabActive = false;
                IsShowMessage = true;
                IsLastRegisterDateVisible = true;
            }
            else
            {
                IsRegistrationTabActive = false;
                IsPreRegistrationTabActive = true;
                IsShowMessage = false;
                IsLastRegisterDateVisible = false;
            }
        }

        async void RegistrationClicked(string param)
        {
            // The command parameter is compared with CHECK_REGISTRATION. Any other value is
            // treated as a registration request.
            if(CHECK_REGISTRATION.Equals(param))
            { 
                if (IsCheckRegisterButtonEnable)
                {
                    // The buttons stay disabled until the sync helper calls MoveToNextPage.
                    IsLoading = true;
                    IsCheckRegisterButtonEnable = false;
                    IsRegisterButtonEnable = false;
                    IsChangeScreenButtonEnable = false;
                    FirstSyncHelper firstSyncHelper = new FirstSyncHelper(_uniqueDeviceId, _localLogsService, this);
                    // No sync parameters are passed here, unlike the pre-registration path, which
                    // passes the server response.
                    firstSyncHelper.CheckForSync(null);
                    
                }
                else
                    await _pageDialogService.DisplayAlertAsync("Alert","Please Register first.","Ok");
            }
            else
            {
                if (IsRegisterButtonEnable)
                {
                    if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Company) && !string.IsNullOrEmpty(Mobile))
                    {
                        // Name and Company allow at most 30 characters and Mobile at most 15,
                        // which matches the alert text.
                        if (Name.Length < 31 && Company.Length < 31 && Mobile.Length < 16)
                        {
                            CallRegisterDeviceApi();
                        }
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync("Alert", "Please enter valid details. Name and" +
                                    " Company upto 30 characters, Mobile upto 15 characters", "Ok");
                        }
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("Alert", "Please enter name, company and mobile number mandatory fields", "Ok");
                    }
                }
            }
        }

        async void CallRegisterDeviceApi()
        {
            IsLoading = true;
            IsCheckRegisterButtonEnable = false;
            IsChangeScreenButtonEnable = false;
            if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                // The register button is disabled while the request runs, so repeat taps cannot
                // send a second request.
                if (IsRegisterButtonEnable)
                {
                    IsRegisterButtonEnable = false;
                    registrationDetailsModel = new RegistrationDetailsModel {
                        Company = Company,
                        Name = Name,
                        Mobile = Mobile,
                        SerialNumber = SerialNumber,
                        DateTime = AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss") };
                    var result = await restService.RegisterDeviceApi(registrationDetailsModel);
                    if(result)
                    {
                        // The details are saved only after the server accepts them. OnNavigatedTo
                        // reloads them on the next visit and re-enables the check button.
                        LocalPropertiesStorage.SaveRegistrationDetails(registrationDetailsModel);
                        IsShowMessage = true;
                        LastRegistrationDate = "Registration sent successfully at " + registrationDetailsModel.DateTime;
                        IsCheckRegisterButtonEnable = true;
                        _isRegisteredBefore = true;
                        IsCheckRegisterButtonVisible = true;
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("Alert", "Device register request already send. Please try later...", "Ok");
                    }
                    IsRegisterButtonEnable = true;
                }
            }
            else
            {
                IsRegisterButtonEnable = true;
                await _pageDialogService.DisplayAlertAsync("Network Issue", "You have little or no web connectivity, please wait until you have a connection and try again", "Ok");
            }
            // Every path ends here and restores the loading and tab state.
            IsLoading = false;
            IsCheckRegisterButtonEnable = true;
            IsChangeScreenButtonEnable = true;
        }

        void RxPreRegisterCodeEvent()
        {
            // Watches this view model's own PropertyChanged for PreRegisterCode and feeds the
            // current length to UpdatePreRegCode. Switch keeps only the latest inner observable,
            // so if a newer edit arrives before an older length has been delivered, the older one
            // is dropped. The edits UpdatePreRegCode makes to PreRegisterCode come back through
            // this same pipeline whenever SetProperty raises the event.
            var preRegisterCodeEvent = Observable.FromEventPattern<PropertyChangedEventArgs>(this, nameof(PropertyChanged))
                .Where(x => x.EventArgs.PropertyName == nameof(PreRegisterCode)).Select(_ => Observable.FromAsync<int>(async (CancellationToken) =>
                {
                    return PreRegisterCode.Length;
                }));
            preRegisterCodeEvent.Switch().Subscribe((codeLength) => UpdatePreRegCode(codeLength));
        }

        /// <summary>
        /// Formats the code in 8-4-4-4-12 groups as it is typed and keeps it at 36 characters or
        /// fewer. oldCodeLength lets deletions pass without adding dashes back. For example, at
        /// "ABCDEFGH-" a backspace gives length 8 with old length 9, so no dash is appended. Typing
        /// "X" then gives "ABCDEFGHX" at length 9, and a dash is inserted at index 8, giving
        /// "ABCDEFGH-X".
        /// </summary>
        void UpdatePreRegCode(int codeLength)
        {
            // Upper case is for display only. PreRegistrationClicked lowers the case again before
            // sending.
            PreRegisterCode = PreRegisterCode.ToUpper();
            if (codeLength > 36)
            { 
                PreRegisterCode = PreRegisterCode.Substring(0, 36);
                IsPreRegisterButtonEnable = true;
            }
            else if (codeLength == 36)
            {
                IsPreRegisterButtonEnable = true;
            }
            else
            {
                // Only growth adds dashes. Without this check, backspacing over a dash would put
                // it straight back.
                if(oldCodeLength < codeLength)
                {
                    if (codeLength == 8 || codeLength == 13 || codeLength == 18 || codeLength == 23)
                    {
                        PreRegisterCode += "-";
                    }

                    // Covers a character typed where a dash should be, such as after one was
                    // deleted. When the dash was already appended at the previous length, index
                    // codeLength-1 already holds '-' and nothing changes.
                    if (codeLength == 9 || codeLength == 14 || codeLength == 19 || codeLength == 24)
                    {
                        if (!PreRegisterCode[codeLength-1].Equals('-'))
                            PreRegisterCode = PreRegisterCode.Insert(codeLength - 1, "-");
                    }

                }
                IsPreRegisterButtonEnable = false;
            }
            // Must be recorded after the edits above, so the next call can tell growth from
            // deletion.
            oldCodeLength = codeLength;
        }

        async void PreRegistrationClicked()
        {
            if(!DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                await _pageDialogService.DisplayAlertAsync("Error", "No internet. Please try again!", "Ok");
                return;
            }

            // The length is checked again here, and not only through the button state, so only a
            // full 36-character code is sent.
            var regCode = PreRegisterCode.ToLower();
            if(regCode.Length != 36)
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Invalid registration code. Please try again!", "Ok");
                return;
            }

            IsLoading = true;
            IsPreRegisterButtonEnable = false;
            IsChangeScreenButtonEnable = false;
            SyncParamsResponse paramsResponse = await restService.PreRegisterDeviceApi(regCode, SerialNumber);
            // On success the loading and button state is left as it is. MoveToNextPage or
            // GotoRegistration resets it when the sync reports back.
            if(paramsResponse != null)
            {
                IsLastRegisterDateVisible = true;
                FirstSyncHelper firstSyncHelper = new FirstSyncHelper(_uniqueDeviceId, _localLogsService, this);
                firstSyncHelper.CheckForSync(paramsResponse);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Invalid registration code. Please try again!", "Ok");
                IsLoading = false;
                IsPreRegisterButtonEnable = true;
                IsChangeScreenButtonEnable = true;
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The device id is loaded first because both sync paths build FirstSyncHelper with it.
            _uniqueDeviceId = await DeviceInfoHelper.GetInstance.GetUniqueDeviceId();
            registrationDetailsModel = LocalPropertiesStorage.GetRegistrationDetails();
            // Details saved from an earlier registration mean one was already sent, so the form is
            // refilled and checking is allowed.
            if (registrationDetailsModel != null)
            {
                Name = registrationDetailsModel.Name;
                Company = registrationDetailsModel.Company;
                Mobile = registrationDetailsModel.Mobile;
                _isRegisteredBefore = true;
                LastRegistrationDate = "Registration sent successfully at " + registrationDetailsModel.DateTime;
                IsCheckRegisterButtonEnable = true;
                IsCheckRegisterButtonVisible = true;
            }
            else
            {
                IsCheckRegisterButtonEnable = false;
                IsCheckRegisterButtonVisible = false;
            }
        }

        public void ShowMessage(string message)
        {
            // This exact text switches the page into sync mode. Messages that arrive before it are
            // ignored. Once set, _isSyncRunning stays true for the life of this view model, and
            // every later message replaces the date line.
            if ("Data sync in progress... please wait.".Equals(message))
            {
                _isSyncRunning = true;
                IsShowMessage = false;
            }

            if (_isSyncRunning)
            { 
                LastRegistrationDate = message;
            }
        }

        /// <summary>
        /// Callback from the sync helper that decides where to go next. "MainPage" and
        /// "DeviceRegistrationPage" are matched exactly. Any other name navigates to pageUrl only
        /// when pageUrl is non-empty. An empty pageName just hides the loading image.
        /// </summary>
        public void MoveToNextPage(string pageName, string pageUrl)
        {
            IsLoading = false;
            if (!string.IsNullOrEmpty(pageName))
            {
                if (pageName.Equals("MainPage"))
                {
                    GoToMainPage();
                }
                else if (pageName.Equals("DeviceRegistrationPage"))
                {
                    GotoRegistration();
                }
                else
                {
                    if (!string.IsNullOrEmpty(pageUrl))
                    {
                        GotoPage(pageUrl);
                    }
                }
            }
        }

        private void GotoPage(string page)
        {
            // The sync helper calls back through ISyncProcessCallback, so navigation is marshalled
            // onto the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _navigationService.NavigateAsync(page);
            });
        }

        /// <summary>
        /// Stays on this page and re-enables every button, so the user can retry.
        /// </summary>
        private void GotoRegistration()
        {
            IsLoading = false;
            IsRegisterButtonEnable = true;
            IsCheckRegisterButtonEnable = true;
            IsChangeScreenButtonEnable = true;
        }

        private void GoToMainPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _navigationService.NavigateAsync("NavigationPage/MainPage");
            });
        }

        public void ShowProgress(float progress, bool isProgressVisible)
        {
            
        }
    }
}
