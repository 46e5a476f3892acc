/*
 * Drives the home screen of a site sign-in device. It shows the project, zone, last sync time,
 * today's date and the number of operatives on site, and dims each sign-in tile according to the
 * configuration. Most tile commands check their enable flag and whether a sync is running, record
 * the chosen flow in AppSettingsRepository.CurrentFlowProcess, and then navigate. On Android, NFC
 * card reads arrive as MessagingCenter messages, subscribed when the page becomes active and
 * removed when it is left. Each CSCS or Mifare card is looked up in the local database and leads
 * to a face, fingerprint or identification page, an alert, or an offer to enrol. Background sync
 * messages refresh the screen when a sync succeeds.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prism.Services;
using Syrovex.Views;
using Syrovex.Views.VerifyCscs;
using Plugin.Media;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Database.Tables;
using System.Collections.Generic;
using Syrovex.Services.Fingerprint;
using Prism.Common;
using Syrovex.Core;
using Syrovex.Models;
using Syrovex.Helper;
using Syrovex.Utils;
using Syrovex.Messages;
using Syrovex.Services;
using Prism.Unity;
using Prism;
using Syrovex.Services.Nfc;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Uses _database, _pageDialogService, _navigationService, IsSensorAvailable, IsSyncInProgress
    /// and the nag bar helpers without declaring them here. Shared singletons carry the chosen
    /// operative and flow to the pages it opens.
    /// </summary>
    public class HomePageViewModel : CommonSyncViewModel
    {
        /// <summary>
        /// Caps fingerprint sensor Init calls at 3 for the whole life of this view model, because
        /// _sensorRetryCount is never lowered here.
        /// </summary>
        private const int SENSOR_RETRY_THRESHOLD = 3;
        /// <summary>
        /// Shown, with the fingerprint tile dimmed, whenever HasSensorInitialized returns false.
        /// </summary>
        private const string SENSOR_ERROR_MESSAGE = "A problem has occurred when initialising the fingerprint sensor. Please contact support at help.desk@vendor.example.";

        #region Bool

        /// <summary>
        /// These flags are recomputed by OnConfigSettingUpdate and checked by the command handlers,
        /// so a tap on a dimmed tile does nothing.
        /// </summary>
        private bool isManualSignInOutEnabled;
        private bool isCSCSSignInOutEnabled;
        private bool isFacialRecognitionInOutEnabled;
        private bool isPinButtonEnabled;
        private bool _updateAvailable;

        private readonly INfcService _nfcService;

        /// <summary>
        /// Read once in the constructor and not refreshed by OnConfigSettingUpdate, so a settings
        /// change only takes effect in a new view model.
        /// </summary>
        private bool isMifareScanEnabled;
        private readonly IDynamicAlertService _dynamicAlert;

        #endregion

        #region UI Goverened Properties

        /// <summary>
        /// Filled asynchronously by OnDatabaseUpdate. SignOutClicked relies on it, so it reflects
        /// the most recent refresh rather than a live count.
        /// </summary>
        int _totalNoOfOperativesInSite = 0;
        private string _projectName;
        private string _zoneName;
        private string _lastSyncDateTime;
        private string _operativeCountText;
        private string _cscsMessage;
        /// <summary>
        /// Turns "Red" when LocalPropertiesStorage reports that the last database sync failed.
        /// </summary>
        private string _syncTimeTextColor = "White";
        private string _todayDate = "";
        /// <summary>
        /// Every opacity takes one of two values: 1 for a usable tile, 0.2 for a dimmed one.
        /// </summary>
        private double _fingerprintOpacity;
        private double _cSCSOpacity;
        private double _signInOutOpacity;
        private double _facialRecognitionOpacity;
        private double _pinSignInOutOpacity;

        bool _isLoadingCSCS = false;
        bool _isLastSyncVisible = true;
        /// <summary>
        /// True when the database holds more than one client.
        /// </summary>
        bool _isMCDIR = false;
        bool _isGpsOn = false;
        bool _isNfcOn = false;

        public DelegateCommand SignInCommand { get; set; }
        public DelegateCommand SignOutCommand { get; set; }
        public DelegateCommand PinImageTappedCommand { get; set; }
        public DelegateCommand FacialRecognitionTappedCommand { get; set; }
        public DelegateCommand FingerprintSignOutCommand { get; set; }
        public DelegateCommand CscsNFCVerfiyCommand { get; set; }
        public DelegateCommand InstallUpdateCommand { get; set; }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs, so the bound view
        /// updates on real changes.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                SetProperty(ref _projectName, value);
            }
        }

        public string ZoneName
        {
            get
            {
                return _zoneName;
            }

            set => SetProperty(ref _zoneName, value);
        }

        public string LastSyncDateTime
        {
            get
            {
                return _lastSyncDateTime;
            }

            set => SetProperty(ref _lastSyncDateTime, value);
        }

        public string SyncTimeTextColor
        {
            get
            {
                return _syncTimeTextColor;
            }

            set => SetProperty(ref _syncTimeTextColor, value);
        }

        public string TodayDate
        {
            get
            {
                return _todayDate;
            }

            set => SetProperty(ref _todayDate, value);
        }

        public string OperativeCountText
        {
            get
            {
                return _operativeCountText;
            }

            set => SetProperty(ref _operativeCountText, value);
        }

        public string CSCSMessage
        {
            get
            {
                return _cscsMessage;
            }

            set => SetProperty(ref _cscsMessage, value);
        }

        public double FingerprintOpacity
        {
            get
            {
                return _fingerprintOpacity;
            }

            set => SetProperty(ref _fingerprintOpacity, value);
        }

        public double CSCSOpacity
        {
            get
            {
                return _cSCSOpacity;
            }

            set => SetProperty(ref _cSCSOpacity, value);
        }

        public double SignInOutOpacity
        {
            get
            {
                return _signInOutOpacity;
            }

            set => SetProperty(ref _signInOutOpacity, value);
        }

        public double PinSignInOutOpacity
        {
            get
            {
                return _pinSignInOutOpacity;
            }

            set => SetProperty(ref _pinSignInOutOpacity, value);
        }

        public double FacialRecognitionOpacity
        {
            get
            {
                return _facialRecognitionOpacity;
            }

            set => SetProperty(ref _facialRecognitionOpacity, value);
        }

        /// <summary>
        /// During a CSCS read, IsLoadingCSCS and IsLastSyncVisible are set to opposite values, so
        /// the progress text replaces the last-sync line.
        /// </summary>
        public bool IsLoadingCSCS
        {
            get
            {
                return _isLoadingCSCS;
            }

            set
            {
                SetProperty(ref _isLoadingCSCS, value);
            }
        }

        public bool IsLastSyncVisible
        {
            get
            {
                return _isLastSyncVisible;
            }

            set
            {
                SetProperty(ref _isLastSyncVisible, value);
            }
        }

        /// <summary>
        /// Kept equal to AppSettingsRepository.IsMCDIR by OnDatabaseUpdate.
        /// </summary>
        public bool IsMCDIR
        {
            get
            {
                return _isMCDIR;
            }

            set
            {
                SetProperty(ref _isMCDIR, value);
            }

        }


        /// <summary>
        /// Set once in the constructor and not refreshed afterwards.
        /// </summary>
        public bool IsGpsOn
        {
            get
            {
                return _isGpsOn;
            }

            set
            {
                SetProperty(ref _isGpsOn, value);
            }
        }

        /// <summary>
        /// Refreshed only on tablets, in DisplayChanges.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                return _updateAvailable;
            }

            set
            {
                SetProperty(ref _updateAvailable, value);
            }
        }

        /// <summary>
        /// Refreshed from the NFC service each time DisplayChanges runs.
        /// </summary>
        public bool IsNfcOn
        {
            get
            {
                return _isNfcOn;
            }

            set
            {
                SetProperty(ref _isNfcOn, value);
            }
        }

        #endregion


        #region MIFARE_Settings & processing
        /// <summary>
        /// These guards stop a repeated activation from adding a second subscription for the same
        /// message. OnNavigatedFrom and SetUpForNfc reset them when the subscriptions are removed.
        /// </summary>
        private bool CSCSMessagingLoaded { get; set; }
        private bool MifareMessagingLoaded { get; set; }

        /// <summary>
        /// Counts fingerprint sensor Init attempts across every call to HasSensorInitialized.
        /// </summary>
        int _sensorRetryCount = 0;
        /// <summary>
        /// True while a Mifare card, or the face-recognition-off dialog, is being handled. Mifare
        /// messages that arrive meanwhile are dropped.
        /// </summary>
        bool isMifareProcessing = false;
        #endregion

        /// <summary>
        /// The sync subscription and the IsActiveChanged handler are attached here, once per
        /// instance. GPS counts as on only when the location service is on and CurrLatitude is
        /// above zero.
        /// </summary>
        public HomePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDynamicAlertService dynamicAlert,  INfcService nfcService)
        {
            _database = DatabaseManager.GetInstance();
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _dynamicAlert = dynamicAlert;
            _nfcService = nfcService;

            SignInCommand = new DelegateCommand(SignInClicked);
            SignOutCommand = new DelegateCommand(SignOutClicked);
            FingerprintSignOutCommand = new DelegateCommand(FingerprintSignOutClicked);
            CscsNFCVerfiyCommand = new DelegateCommand(CscsNFCVerfiyClicked);
            PinImageTappedCommand = new DelegateCommand(PinNumberImageTapped);
            InstallUpdateCommand = new DelegateCommand(UpdateAppVersion);
            FacialRecognitionTappedCommand = new DelegateCommand(FaceRecognitionTapped);

            IsGpsOn = DependencyService.Get<IGeoLocationService>().IsLocationOn() && AppSettingsRepository.GetInstance().CurrLatitude > 0d;
            IsActiveChanged += HandleIsActive;
            isMifareScanEnabled = AppSettingsRepository.GetInstance().IsMifareNfcScanAvaliable;

            RegisterMessagingCenterForSync();
            LocalPropertiesStorage.SaveIsAttemptingSync(IsSyncInProgress);

            UpdateHomePageNagBar();
        }

        /// <summary>
        /// Example: with ManualSignin 1, PINHomeScreenButtonEnabled false, NFC enabled and
        /// CSCSSettings 2, the manual tiles get 1, the PIN tile 0.2 and CSCS 1. With NFC disabled,
        /// CSCS is off whatever its setting. Once three sensor retries are used up, fingerprint
        /// gets 0.2.
        /// </summary>
        private void OnConfigSettingUpdate()
        {
            isManualSignInOutEnabled = AppSettingsRepository.GetInstance().ManualSignin != 0;
            isCSCSSignInOutEnabled = _nfcService.IsEnabled ? AppSettingsRepository.GetInstance().CSCSSettings > 0 : false;
            isFacialRecognitionInOutEnabled = IsFacialRecognitionEnabled();
            isPinButtonEnabled = AppSettingsRepository.GetInstance().PINHomeScreenButtonEnabled;
            CSCSOpacity = isCSCSSignInOutEnabled ? 1 : 0.2;
            FingerprintOpacity = _sensorRetryCount < SENSOR_RETRY_THRESHOLD ? 1 : 0.2;
            SignInOutOpacity = isManualSignInOutEnabled ? 1 : 0.2;
            FacialRecognitionOpacity = isFacialRecognitionInOutEnabled ? 1: 0.2;
            PinSignInOutOpacity = isPinButtonEnabled && isManualSignInOutEnabled ? 1 : 0.2;
        }

        /// <summary>
        /// async void, so DisplayChanges does not wait for it. If LocationDetails is null, every
        /// bound value keeps its previous content.
        /// </summary>
        private async void OnDatabaseUpdate()
        {
           
            if (AppSettingsRepository.GetInstance().LocationDetails != null)
            {
                ProjectName = AppSettingsRepository.GetInstance().LocationDetails.location_name;
                ZoneName = AppSettingsRepository.GetInstance().LocationDetails.zone_name;
                LastSyncDateTime = "Last Synchronised " + LocalPropertiesStorage.GetSavedLastSyncDateTime();

                if (LocalPropertiesStorage.GetIsDBSyncFailed())
                {
                    SyncTimeTextColor = "Red";
                }
                else
                {
                    SyncTimeTextColor = "White";
                   
                }

                // Fetches the database singleton again before the counts are read.
                _database = DatabaseManager.GetInstance();
                _totalNoOfOperativesInSite = await _database.GetAllSignedInUsersCount();

                // Example: a count of 1 gives "1 Operative on Site", 4 gives "4 Operatives on
                // Site", and 0 gives "No Operatives on Site".
                if (_totalNoOfOperativesInSite > 0)
                {
                    if (_totalNoOfOperativesInSite == 1)
                    {
                        OperativeCountText = _totalNoOfOperativesInSite + " Operative on Site";
                    }
                    else
                    {
                        OperativeCountText = _totalNoOfOperativesInSite + " Operatives on Site";
                    }
                }
                else
                {
                    OperativeCountText = "No Operatives on Site";
                }

                int clientsCount = await _database.GetClientsCount();

                // Example: 2 clients sets both IsMCDIR values true; 1 or 0 sets them false.
                if (clientsCount > 1)
                {
                    IsMCDIR = true;
                    AppSettingsRepository.GetInstance().IsMCDIR = true;
                }
                else
                {
                    IsMCDIR = false;
                    AppSettingsRepository.GetInstance().IsMCDIR = false;
                }
            }
        }

        /// <summary>
        /// Runs on every change of IsActive. The display refreshes only on activation, but the NFC
        /// setup runs both ways and decides by whether the current page's Title is "Home".
        /// </summary>
        private void HandleIsActive(object sender, EventArgs args)
        {
            if (IsActive)
            {
                DisplayChanges();
            }

            if (isCSCSSignInOutEnabled || isMifareScanEnabled)
            {
                Page p = PageUtilities.GetCurrentPage(Application.Current.MainPage);
                SetUpForNfc(p.Title == "Home");
            }
        }

        /// <summary>
        /// Does nothing outside Android. On activation it subscribes to CSCS once, to Mifare when
        /// that scan is enabled, and to invalid-card messages each time. On deactivation it removes
        /// them, and the loaded flags are cleared so a later activation subscribes again.
        /// </summary>
        private void SetUpForNfc(bool isActive)
        {
            if (Device.RuntimePlatform == "Android")
            {
                if (isActive)
                {
                    if (!CSCSMessagingLoaded)
                    {
                        RegisterMessagingCenterForCSCSNFC();
                        CSCSMessagingLoaded = true;
                    }
                    if (isMifareScanEnabled && !MifareMessagingLoaded)
                    {
                        RegisterMessagingCenterForMifareClassicNfc();
                        MifareMessagingLoaded = true;
                    }
                    RegisterMessagingCenterForInvalidNfcCard();
                }
                else
                {
                    if (isCSCSSignInOutEnabled && CSCSMessagingLoaded)
                    {
                        UnRegisterMessagingCenterForCSCSNFC();
                        CSCSMessagingLoaded = false;
                    }
                    if (isMifareScanEnabled && MifareMessagingLoaded)
                    {
                        UnregisterMessagingCenterForMifareClassicNfc();
                        MifareMessagingLoaded = false;
                    }
                    UnregisterMessagingCenterForInvalidNfcCard();
                }
            }
        }

        /// <summary>
        /// Tablets lock the configured orientation and check for an app update, while other devices
        /// refresh the nag bar. Config flags are applied before the database refresh starts, so the
        /// tiles update at once while the counts load later.
        /// </summary>
        private void DisplayChanges()
        {
            if(Device.Idiom == TargetIdiom.Tablet)
            {
                DependencyService.Get<IDeviceInfoService>().LockOrientation(AppSettingsRepository.GetInstance().Orientation);
                UpdateAvailable = DependencyService.Get<IUpdateAppService>().UpdateAvailable();
            }
            else
            {
                UpdateHomePageNagBar();
            }
            // Formats today as day, full month name and four-digit year.
            TodayDate = AppDateTime.GetCurrentDateTimeString("dd MMMM yyyy");
            IsNfcOn = _nfcService.IsEnabled;
            OnConfigSettingUpdate();
            OnDatabaseUpdate();
        }

        /// <summary>
        /// Needs both the manual and the PIN flags, matching the PIN tile's opacity rule, and no
        /// running sync.
        /// </summary>
        private async void PinNumberImageTapped()
        {
            if (!isManualSignInOutEnabled || !isPinButtonEnabled || await CheckIfSyncIsRunning())
            {
                return;
            }

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.ManualPinSignInOut;
            await _navigationService.NavigateAsync("PinNumberInputPage?Page=Home");
        }

        /// <summary>
        /// Hands the install to the platform IUpdateAppService.
        /// </summary>
        private async void UpdateAppVersion()
        {          
            await DependencyService.Get<IUpdateAppService>().InstallUpdatedVersion();
        }

        /// <summary>
        /// When IsSingleUserMode is 0, the tile only asks for an NFC card instead of opening the
        /// face page.
        /// </summary>
        private async void FaceRecognitionTapped()
        {
            if (!isFacialRecognitionInOutEnabled || await CheckIfSyncIsRunning())
            {
                return;
            }
            
            if(AppSettingsRepository.GetInstance().IsSingleUserMode == 0)
            {
                await _dynamicAlert.Display("Alert", "Please scan NFC Card against Device");
                return;
            }


            // Set before navigating so the face page is opened from the home screen with this flag
            // raised.
            Constants.IsFaceTemplateHomePage = true;

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.FaceRecognitionSignInOut;
            await _navigationService.NavigateAsync("FaceRecognitionSignInOutPage?Page=Home");
        }

        /// <summary>
        /// Opens the shared sign-in/out page, with the "Sign in" mode given as the Page parameter.
        /// </summary>
        private async void SignInClicked()
        {
            if (!isManualSignInOutEnabled || await CheckIfSyncIsRunning())
            {
                return;
            }

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.ManualSignIn;
            await _navigationService.NavigateAsync("SignInOutPage?Page=Sign in");
        }

        /// <summary>
        /// Checks only the CSCS flag, not whether a sync is running, and its navigation is not
        /// awaited.
        /// </summary>
        private void CscsNFCVerfiyClicked()
        {
            if (!isCSCSSignInOutEnabled)
            {
                return;
            }

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.VerifyCSCS;
            _navigationService.NavigateAsync(nameof(CscsVerifyPage));
        }

        /// <summary>
        /// Uses the count from the last OnDatabaseUpdate; with none on site, it shows an alert
        /// instead of opening the sign-out page.
        /// </summary>
        private async void SignOutClicked()
        {
            if (!isManualSignInOutEnabled || await CheckIfSyncIsRunning())
            {
                return;
            }

            if (_totalNoOfOperativesInSite > 0)
            {               
                AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.ManualSignOut;
                await _navigationService.NavigateAsync("SignInOutPage?Page=Sign out");

            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "No operatives for Sign Off", "Ok");
            }
        }

        /// <summary>
        /// Example: facial recognition on, IsSingleUserMode 0 and no Mifare scan gives false; the
        /// same with Mifare available, or with mode 1, gives true. With facial recognition off, it
        /// is always false.
        /// </summary>
        private bool IsFacialRecognitionEnabled()
        {
            AppSettingsRepository settings = AppSettingsRepository.GetInstance();

            return settings.IsFacialRecognition && !(settings.IsSingleUserMode == 0 && !settings.IsMifareNfcScanAvaliable);
        }

        /// <summary>
        /// A sync check comes before any sensor work, so no Init call is made while a sync runs.
        /// </summary>
        private async void FingerprintSignOutClicked()
        {
            if (await CheckIfSyncIsRunning())
            {
                return;
            }

            if (HasSensorInitialized())
            {
                
                AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.FingerprintSignInOut;
                await _navigationService.NavigateAsync("FingerprintSignInOutPage");
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Fingerprint Sensor Error", SENSOR_ERROR_MESSAGE, "Ok");
                FingerprintOpacity = 0.2;
            }
            
        }

        /// <summary>
        /// Example: with the sensor unavailable and a count of 0, the loop calls Init up to 3
        /// times, stopping early once the sensor reports ready. If it becomes ready after the 2nd
        /// call, the count is 2 and the result is true. Once the count reaches 3, later calls make
        /// no Init and return true only if the sensor has since become available.
        /// </summary>
        private bool HasSensorInitialized()
        {
            LocalPropertiesStorage.WriteInLocalLog("HasSensorInitialized - Checking if FP sensor has already initialized successfully");

            bool hasSensorInitialized = false;
            if (!IsSensorAvailable && _sensorRetryCount < SENSOR_RETRY_THRESHOLD)
            {
                
                // The do-while makes at least one Init call whenever this branch is entered.
                do
                {
                    LocalPropertiesStorage.WriteInLocalLog("HasSensorInitialized - FP sensor re-initialization attempt " + (_sensorRetryCount + 1));
                    DependencyService.Get<IFingerprintSyncService>().Init();
                    _sensorRetryCount++;
                } while (_sensorRetryCount < SENSOR_RETRY_THRESHOLD && !IsSensorAvailable);

                if (IsSensorAvailable)
                {
                    hasSensorInitialized = true;
                }
            }
            else if (IsSensorAvailable)
            {
                hasSensorInitialized = true;
            }

            // Logged on each call once the retries are used up and the sensor is still
            // unavailable.
            if (!IsSensorAvailable &&
                _sensorRetryCount >= SENSOR_RETRY_THRESHOLD)
            {
                LocalPropertiesStorage.WriteInLocalLog("HasSensorInitialized - Failed to re-initialize and check FP sensor - " + SENSOR_RETRY_THRESHOLD + " Retries exceeded");
            }

            return hasSensorInitialized;
        }

        #region SYNC MessagingCenter

        /// <summary>
        /// Registered once, from the constructor. The callback moves to the main thread because
        /// DisplayChanges and the nag bar change bound properties.
        /// </summary>
        private void RegisterMessagingCenterForSync()
        {
            MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.syncStatus)
                    {
                        // A successful sync clears the attempting flag, resets the outstanding
                        // count to 0 and redraws all home screen values.
                        case SyncResultStatus.CompletedOnSuccess:
                            LocalPropertiesStorage.SaveIsAttemptingSync(false);
                            LocalPropertiesStorage.SaveSyncCountoutStanding(0);
                            DisplayChanges();
                            break;

                        case SyncResultStatus.InProcess:
                           
                            break;

                        // On error the attempting flag is cleared and the nag bar shows the error,
                        // but the displayed values are not refreshed.
                        case SyncResultStatus.StopOnError:
                            LocalPropertiesStorage.SaveIsAttemptingSync(false);
                            ShowHomePageNagbarError();
                            break;
                    }
                });
            });
        }

        #endregion

        #region Mifare Classic NFC
        /// <summary>
        /// The isMifareProcessing check runs on the sending thread, before moving to the main
        /// thread. Only the valid-card path and the face-recognition-off dialog hold that flag;
        /// error alerts do not block further reads.
        /// </summary>
        private void RegisterMessagingCenterForMifareClassicNfc()
        {
            MessagingCenter.Subscribe<MifareClassicNfcMessage>(this, "MifareMessage", (message) =>
            {
                if (isMifareProcessing)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!AppSettingsRepository.GetInstance().IsFacialRecognition)
                    {
                        await WrapInIsMifareProcessing(() => _dynamicAlert.ShowIconDialog("Face Recognition Not Activated", "Facial Recognition is not turned on for this device. Please contact system administrator", IconType.OrangeExclamation, false));
                        return;
                    }

                    // Cards read while LocalPropertiesStorage marks the face recognition page are
                    // ignored here.
                    if (LocalPropertiesStorage.isFaceRecPage)
                    {
                        return;
                    }

                    switch (message.MifareNfcMessageStatus)
                    {
                        case MifareClassicNfcMessageStatus.ON_VALID_CARD:
                            await WrapInIsMifareProcessing(() => HandleMifareClassic(message.CardModel));
                            break;

                        case MifareClassicNfcMessageStatus.ON_INVALID_PIN:
                        case MifareClassicNfcMessageStatus.ON_INVALID_MANUFACTURER:
                            // Passes 2 in the position where DisplayAlert passes its display time
                            // in seconds.
                            await _dynamicAlert.Display("Alert", "Mifare card not recognised. Please try again", 2);
                            break;

                        case MifareClassicNfcMessageStatus.ON_CARD_READER_IO_ERROR:
                            await _dynamicAlert.Display("Alert", "Please remove the Mifare card from the sensor and try again", 2);
                            break;

                        case MifareClassicNfcMessageStatus.ON_CARD_MOVED_TO_QUICKLY:
                            await _dynamicAlert.Display("Alert", "Please remove the Mifare card from the sensor and try again", 2);
                            break;

                        case MifareClassicNfcMessageStatus.ON_UNSUCCESSFUL_SCAN:
                            await _dynamicAlert.Display("Alert", "There was an unknown error with the Mifare card reader. Please try again", 2);
                            break;
                    }
                });
            });
        }

        private void UnregisterMessagingCenterForMifareClassicNfc()
        {
            MessagingCenter.Unsubscribe<MifareClassicNfcMessage>(this, "MifareMessage");
        }

        /// <summary>
        /// Sets the flag, awaits the action, then clears it, so the flag is true for the full
        /// duration of the awaited work.
        /// </summary>
        private async Task WrapInIsMifareProcessing(Func<Task> action)
        {
            isMifareProcessing = true;
            await action?.Invoke();
            isMifareProcessing = false;
        }

        /// <summary>
        /// Looks up a token holder by token type id 53 and the card's Pin. In single-user modes 1
        /// and 2, the holder needs at least one single-user sign-in token; in other modes they go
        /// straight to sign-in. An unknown card offers enrolment only while the device is online.
        /// </summary>
        private async Task HandleMifareClassic(MifareClassicCardModel card)
        {
            int? cardHolderId = await _database.GetTokenHolderIdByTokenTypeIdAndNumber(53, card.Pin);

            if (cardHolderId != null)
            {
                OperativeDetailModel operativeDetail = await this._database.GetUserById(cardHolderId.GetValueOrDefault());

                // A null operative passes this check and continues to the mode checks.
                if(operativeDetail != null  && !operativeDetail.is_active)
                {
                    await _dynamicAlert.Display(
                        "Alert",
                        $"Sorry {operativeDetail.first_name} {operativeDetail.last_name} your access rights have been removed. Please see site manager.");
                    await _navigationService.GoBackToRootAsync();

                    return;
                }
                if (AppSettingsRepository.GetInstance().IsSingleUserMode == 1 || AppSettingsRepository.GetInstance().IsSingleUserMode == 2)
                {
                    List<Database.Tables.TableUserTokens> tableUserTokensList = await _database
                        .GetSingleUserSignInTokenForUser(cardHolderId.Value);

                    if (tableUserTokensList == null || tableUserTokensList.Count == 0)
                    {
                        await DisplayAlert(
                            "Mifare Card Error",
                            "Mifare operative found with Mifare card number " + card.Pin + ", but they are not authorised to sign in/out using a Mifare card, see site administrator",
                            5);
                    }
                    else
                    {
                        await GoToMifareSignInOut(cardHolderId.Value);
                    }
                }
                else
                {
                    await GoToMifareSignInOut(cardHolderId.Value);
                }
            }
            else
            {
                if (!DeviceInfoHelper.GetInstance.IsDeviceConnected)
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To enrol using Facial Recognition please ensure the device is online", "OK");
                }
                else
                {
                    bool confirm = await _pageDialogService.DisplayAlertAsync(
                        "New User",
                        "No operative found with MiFare number " + card.Pin + ", do you wish to enrol this operative?",
                        "Yes", "No");

                    if (confirm)
                    {
                        GoToMifareClassicEnrolment(card);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the operative on SignInSignOutRepository and raises IsFaceTemplateHomePage before
        /// navigating, so the face page receives both.
        /// </summary>
        private async Task GoToMifareSignInOut(int userId)
        {
            if (await CheckIfSyncIsRunning())
            {
                return;
            }

            OperativeDetailModel user = await _database.GetUserById(userId);

            SignInSignOutRepository.GetInstance().SetData(user);
            Constants.IsFaceTemplateHomePage = true;

            AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.MifareClassicSignInOut;
            await _navigationService.NavigateAsync("FaceRecognitionSignInOutPage");
        }

        /// <summary>
        /// The card is stored on UserEnrolmentRepository only when GoToEnrolment returns true.
        /// </summary>
        private void GoToMifareClassicEnrolment(MifareClassicCardModel card)
        {
            if (CommonUtil.GoToEnrolment(_navigationService, _pageDialogService, _dynamicAlert))
            {
                UserEnrolmentRepository.GetInstance().MifareCardModel = card;
            }
        }
        #endregion

        #region Handle Invalid Card
        /// <summary>
        /// The callback runs on the sending thread and does not await the dialog. The last argument
        /// passes whether facial recognition is on.
        /// </summary>
        private void RegisterMessagingCenterForInvalidNfcCard()
        {
            Xamarin.Forms.MessagingCenter.Subscribe<InvalidNFCCardTypeMessage>(this, "INVALID_NFC_CARD_TYPE_MESSAGE", (message) => {
                _dynamicAlert.ShowIconDialog("Card Type Not Recognised", "You have not scanned your CSCS or Mifare card. Please try again.", IconType.RedCross, AppSettingsRepository.GetInstance().IsFacialRecognition);                
            });
        }

        private void UnregisterMessagingCenterForInvalidNfcCard()
        {
            MessagingCenter.Unsubscribe<InvalidNFCCardTypeMessage>(this, "INVALID_NFC_CARD_TYPE_MESSAGE");
        }
        #endregion

        #region CSCS Card Messaging
        /// <summary>
        /// Progress updates show the message and hide the last-sync line. GET_IMAGE,
        /// ON_ERROR_OCCURED and CSCS_TURNED_OFF restore both. Expired cards stop here, and a card
        /// with a null CardRegNo is dropped without any alert.
        /// </summary>
        public void RegisterMessagingCenterForCSCSNFC()
        {
            MessagingCenter.Subscribe<CscsNfcMessage>(this, "CscsMessage", (message) => {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (message.CscsNfcMessageStatus)
                    {
                        case CscsNfcMessageStatus.GET_IMAGE:
                            IsLoadingCSCS = false;
                            IsLastSyncVisible = true;
                            if (message.cardModel.CardExpired)
                            {
                                await DisplayAlert("CSCS Card Error", "Your card is expired.");
                                return;
                            }

                            if (message.cardModel.CardRegNo != null)
                            {
                                await ProceedwithCard(message);
                            }
                            break;

                        case CscsNfcMessageStatus.ON_PROGRESS_UPDATE:
                            CSCSMessage = message.OnProgressUpdate;
                            IsLoadingCSCS = true;
                            IsLastSyncVisible = false;
                            break;

                        case CscsNfcMessageStatus.ON_ERROR_OCCURED:
                            IsLoadingCSCS = false;
                            IsLastSyncVisible = true;
                            break;

                        case CscsNfcMessageStatus.CSCS_TURNED_OFF:
                            IsLoadingCSCS = false;
                            IsLastSyncVisible = true;
                            await _dynamicAlert.ShowIconDialog("CSCS Card Warning", "CSCS card sign in/out setting is not enabled for this device. Please see site administrator.", IconType.OrangeExclamation, IsFacialRecognitionEnabled());
                            break;
                        default:
                            break;
                    }
                });
            });
        }

        private void UnRegisterMessagingCenterForCSCSNFC()
        {
            // Writes a trace line to the console before unsubscribing.
            Console.Write("UnRegisterMessagingCenterForCSCSNFC");
            MessagingCenter.Unsubscribe<CscsNfcMessage>(this, "CscsMessage");
        }

        /// <summary>
        /// The lookup includes inactive holders so a deactivated operative gets the access-removed
        /// message instead of the enrolment offer. After that, a known holder passes the
        /// single-user token, IsNotValid, expiry and supplier checks in that order before routing.
        /// </summary>
        private async Task ProceedwithCard(CscsNfcMessage cscsInfo)
        {
            string cardNumber = cscsInfo.cardModel.CardRegNo;
            OperativeDetailModel cardSigninUserDetails = await _database.GetRegisteredCardNumberHolders(cardNumber, isEnroll: false, includeInactive: true);

            if (cardSigninUserDetails != null && !cardSigninUserDetails.is_active)
            {
                await DisplayAlert(
                    "Alert",
                    $"Sorry {cardSigninUserDetails.first_name} {cardSigninUserDetails.last_name} your access rights have been removed. Please see site manager.");

                return;
            }

            if (cardSigninUserDetails != null)
            {
                if (AppSettingsRepository.GetInstance().IsSingleUserMode == 1 ||
                    AppSettingsRepository.GetInstance().IsSingleUserMode == 2)
                {
                    List<Database.Tables.TableUserTokens> tableUserTokensList = await _database
                        .GetSingleUserSignInTokenForUser(cardSigninUserDetails.user_id);

                    if (tableUserTokensList.Count == 0)
                    {
                        await DisplayAlert(
                            "CSCS Card Error",
                            "CSCS operative found with CSCS card number " + cardNumber + ", but they are not authorised to sign in/out using a CSCS card, see site administrator",
                            5);
                        return;
                    }
                }

                if (cardSigninUserDetails.IsNotValid)
                {
                    await DisplayAlert("CSCS Card Error", "Multiple Uses of CSCS card found - Sign In Not Allowed.", 5);
                    return;
                }

                if (!cardSigninUserDetails.isNotExpiredAndActive)
                {
                    await DisplayAlert(
                        "CSCS Card Error", 
                        "Sorry your Card token is Expired or not active, please see site manager.",
                        5);
                    return;
                }

                // Example: a single-use token with CSCSSettings equal to FingerOrCSCS becomes
                // dual. A dual token with setting 3 stays dual. Any token with setting 1 becomes
                // enroll and ends in the disabled alert.
                CSCSUseType type = CSCSUseType.single;

                if (cardSigninUserDetails.token_type_id == (int)DonTokenTypeName.DualAuthCardNumber)
                {
                    type = CSCSUseType.dual;
                }

                int cscsSettings = AppSettingsRepository.GetInstance().CSCSSettings;
                if (cscsSettings == 1)
                {
                    type = CSCSUseType.enroll;
                }
                else if (type != CSCSUseType.enroll && type != CSCSUseType.dual)
                {
                    // Not allowed to override enroll fail or dual
                    if (cscsSettings == 3)
                    {
                        type = CSCSUseType.single;
                    }
                    else if (cscsSettings == (int)CSCSSignInSettings.FingerOrCSCS)
                    {
                        type = CSCSUseType.dual;
                    }
                }

                // Any supplier_id below -1 stops with a retry alert; -1 and above continue.
                if (cardSigninUserDetails.supplier_id < -1)
                {
                    LocalPropertiesStorage.WriteInLocalLog("CSCS: Error in getting User info userId=" + cardSigninUserDetails.user_id + " supplierId=" + cardSigninUserDetails.supplier_id);
                    await DisplayAlert("Alert", "Error Retrieving User Information. Please try again", 5);
                    return;
                }
               
                switch (type)
                {
                    case CSCSUseType.enroll:
                        await DisplayAlert("CSCS Card Error", "CSCS Card sign in/out disabled on device, see site manager.", 5);
                        
                        break;

                    case CSCSUseType.failed:
                        await DisplayAlert("CSCS Card Error", "Multiple Uses of CSCS card found - Sign In Not Allowed", 5);
                        
                        break;

                    // Facial recognition picks the next page: the face page when on, otherwise
                    // IdentificationPage.
                    case CSCSUseType.single:
                        if (await CheckIfSyncIsRunning())
                        {                            
                            return;
                        }
                       
                        if (await CheckIfCannotProceedDueFacialRecognition(cardSigninUserDetails.user_id))
                        {
                            return;
                        }

                        
                        
                        SignInSignOutRepository.GetInstance().SetData(cardSigninUserDetails);                        
                        AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.CSCSSignInOut;

                        if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                        {
                            
                            Constants.IsFaceTemplateHomePage = true;
                            await _navigationService.NavigateAsync("FaceRecognitionSignInOutPage");
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("IdentificationPage");
                        }

                        break;

                    // Without facial recognition, dual mode needs the fingerprint sensor.
                    // IsDualAuth and CardNumber are written onto the model before it is stored for
                    // the next page.
                    case CSCSUseType.dual:
                        if (await CheckIfSyncIsRunning()) return;

                        if(!AppSettingsRepository.GetInstance().IsFacialRecognition && !IsSensorAvailable)
                        {
                            await DisplayAlert(
                                "Fingerprint Sensor Error",
                                "Dual mode is enabled but no fingerprint sensor has been detected. Please set your config settings to single mode.",
                                5);
                            return;
                        }

                        if (await CheckIfCannotProceedDueFacialRecognition(cardSigninUserDetails.user_id))
                        {
                            return;
                        }

                        
                        cardSigninUserDetails.IsDualAuth = true;
                        cardSigninUserDetails.CardNumber = cardNumber;
                        SignInSignOutRepository.GetInstance().SetData(cardSigninUserDetails);
                        AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.CSCSSignInOut;

                        LocalPropertiesStorage.WriteInLocalLog("CSCS Type Dual Auth ");
                        if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                        {
                            Constants.IsFaceTemplateHomePage = true;
                            await _navigationService.NavigateAsync("FaceRecognitionSignInOutPage");

                        }
                        else
                        {
                            await _navigationService.NavigateAsync("FingerprintSignInOutPage");
                        }
                        break;
                }
                
                
            }
            else
            {
                // An unregistered card with known qualifications is refused, with a different
                // message when CSCSSettings is 1; only a card with no qualifications offers
                // enrolment.
                if (await DatabaseManager.GetInstance().GetRegisteredUserQualifications(cardNumber))
                {
                    int cscsSettings = AppSettingsRepository.GetInstance().CSCSSettings;
                    if (cscsSettings == 1)
                    {
                        await DisplayAlert("CSCS Card Error", "CSCS Card sign in/out disabled on device, see site manager.", 5);
                        return;
                    }

                    await DisplayAlert(
                        "CSCS Card Error",
                        "CSCS operative found with CSCS card number " + cardNumber + ", but they not authorised to sign in/out using CSCS card, see site administrator",
                        5);
                }
                else
                {
                    bool confirm = await _pageDialogService.DisplayAlertAsync("New User", "No operative found with this CSCS card number " + cardNumber + ", do you wish to enrol this operative?", "Yes", "No");
                    if (confirm)
                    {
                        AskToregisterFromUnknownCard(cscsInfo.cardModel);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the Mifare enrolment: the card model is stored only when GoToEnrolment
        /// returns true.
        /// </summary>
        public void AskToregisterFromUnknownCard(CSCSCardModel cscsInfo)
        {
            if (CommonUtil.GoToEnrolment(_navigationService, _pageDialogService, _dynamicAlert))
            {
                UserEnrolmentRepository.GetInstance().cardModel = cscsInfo;
            }
        }
        #endregion

        /// <summary>
        /// Reads the sync-running flag from local storage. It shows a dialog and returns true so
        /// callers return early; otherwise it returns false silently.
        /// </summary>
        private async Task<bool> CheckIfSyncIsRunning()
        {
            if (LocalPropertiesStorage.GetIsSyncRunning())
            {
                await _dynamicAlert.ShowIconDialog("Sync In Progress", "Data sync in progress... please wait for sync to complete.", IconType.OrangeExclamation, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when facial recognition is on and the user has no face token. The
        /// &amp;&amp; short-circuit skips the database query when facial recognition is off.
        /// </summary>
        public async Task<bool> CheckIfCannotProceedDueFacialRecognition(int userId)
        {
            bool isUserCannotLoginAccordingFacialRecSetting = AppSettingsRepository.GetInstance().IsFacialRecognition && !await _database.IsUserHasToken(userId, TokenTypes.FacialRecognitionToken);
           
            if (isUserCannotLoginAccordingFacialRecSetting)
            {
                await DisplayAlert("Alert", "Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin", 5);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With facial recognition on, the timed dynamic alert is used. Otherwise a modal dialog
        /// with "Ok" appears and displayTimeSec is ignored.
        /// </summary>
        private async Task DisplayAlert(string title, string message, int displayTimeSec = 5)
        {
            if (AppSettingsRepository.GetInstance().IsFacialRecognition)
            {
                await _dynamicAlert.Display(title, message, displayTimeSec);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(title, message, "Ok");
            }
        }

        /// <summary>
        /// The NFC listener runs only while this page is shown. IsNFCPage tells other code that
        /// card reads belong to the home screen. Every sign in or out starts here, so the last
        /// visit's choices are cleared first.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            SignInSignOutRepository.GetInstance().Reset();
            AppSettingsRepository.GetInstance().IsNFCPage = true;
            _nfcService.StartListener();
        }

        /// <summary>
        /// Undoes OnNavigatedTo and the NFC subscriptions, and clears the loaded flags so
        /// SetUpForNfc subscribes again on return.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _nfcService.StopListener();
            AppSettingsRepository.GetInstance().IsNFCPage = false;
            if (isCSCSSignInOutEnabled)
            {
                UnRegisterMessagingCenterForCSCSNFC();
                CSCSMessagingLoaded = false;
            }
            if (isMifareScanEnabled)
            {
                UnregisterMessagingCenterForMifareClassicNfc();
                MifareMessagingLoaded = false;
            }
         
            UnregisterMessagingCenterForInvalidNfcCard();
        }
    }
}
