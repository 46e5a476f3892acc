/*
 * Drives a fingerprint check that identifies an operative, either to confirm an evacuation or to
 * confirm a failed fingerprint report. OnNavigatedTo reads the mode from the "Page" navigation
 * parameter into fPVerifyFor, and that field later decides where GoToNext and the manual search
 * go. The scanner is controlled only by sending FPVerifyMessage statuses on the
 * "FINGERPRINT_VERIFY_MESSAGE" channel. Identification results arrive on the same channel and
 * IdentifyUserId turns them into alerts, a rescan or a database lookup. App lifecycle messages
 * stop the sensor in the background and re-arm it in the foreground unless an alert is open.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class FPUserVerifyPageViewModel : LegacyBaseViewModel
    {
        /// <summary>
        /// Set only in OnNavigatedTo. If "Page" is neither "Evacuation" nor "FailedReportVerify",
        /// it keeps its default, and ManualSelectionClicked then takes the FailedReportVerify route
        /// because only EvacuationVerify is tested.
        /// </summary>
        private FPVerifyFor fPVerifyFor;


        /// <summary>
        /// Starts true, so the manual search option shows until something binds or sets it
        /// otherwise.
        /// </summary>
        private bool _isManualSelectionVisible = true;
        public bool IsManualSelectionVisible
        {
            get => _isManualSelectionVisible;
            set => SetProperty(ref _isManualSelectionVisible, value);
        }

        public DelegateCommand ManualSelectionCommand { get; set; }

        /// <summary>
        /// Indicates if the alert in the view model is displayed.
        /// This variable is used to ensure that when the alert is shown and the app is resumed, the fingerprint scanner is not opening up.
        /// </summary>
        public bool IsAlertVisible { get; set; } = false;

        public FPUserVerifyPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            // The command has no CanExecute, so it can always run.
            ManualSelectionCommand = new DelegateCommand(ManualSelectionClicked);
        }

        /// <summary>
        /// Does a full DeInit, which also drops the verify-message subscription, before leaving, so
        /// a late scan result is not handled by this page. The search page gets the same Page value
        /// that selected the mode here.
        /// </summary>
        private void ManualSelectionClicked()
        {
            DeInit();
            if (fPVerifyFor == FPVerifyFor.EvacuationVerify)
            {
                _navigationService.NavigateAsync("ManualUserSearchPage?Page=Evacuation");
            }
            else
            {
                _navigationService.NavigateAsync("ManualUserSearchPage?Page=FailedReportVerify");
            }
        }

        /// <summary>
        /// Tears down the sensor and subscription first, then returns to the root page rather than
        /// one page back.
        /// </summary>
        public override void CancelClicked()
        {
            DeInit();
            _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Same teardown as cancel, but the actual back navigation is left to the base class.
        /// </summary>
        public override void BackClicked()
        {
            DeInit();
            base.BackClicked();
        }

        /// <summary>
        /// Called once an operative is identified. Only the sensor is stopped and the verify
        /// subscription stays, so ReInitialiseSensor can resume scanning on this page if the
        /// operative declines. For evacuation, the operative is stored on SignInSignOutRepository
        /// before the signature page opens.
        /// </summary>
        private async void GoToNext(OperativeDetailModel operativeDetail)
        {
            DeInit(FingerPrintStatus.onDeINITSensorOnly);
            switch (fPVerifyFor)
            {
                case FPVerifyFor.EvacuationVerify:
                    SignInSignOutRepository.GetInstance().SetData(operativeDetail);
                    await _navigationService.NavigateAsync("UserSignaturePage");
                    break;
                case FPVerifyFor.LogFPReportVerify:
                    // The operative must confirm by name. Answering No re-arms the sensor so
                    // someone else can scan.
                    bool isValid = await _pageDialogService.DisplayAlertAsync("Verify", $"Is {operativeDetail.FullName} confirming the fingerprint report?", "Yes", "No");
                    if (isValid)
                    {
                        // Set on the shared repository before the save call, because
                        // SaveDataForFailedSignInOut takes no arguments.
                        ReportFailedSignInOutRepository.GetInstance.LoggedByUserId = operativeDetail.user_id;
                        bool isInserted = await Database.SignInOutUtil.SaveDataForFailedSignInOut();
                        if (isInserted)
                        {
                            // The retry count returns to 0 only after a successful insert. A
                            // failed insert shows an error and stays on this page without
                            // re-arming the sensor.
                            LocalPropertiesStorage.SaveFPRetryCount(0);
                            await _pageDialogService.DisplayAlertAsync("Alert", "Report saved successfully!", "Ok");
                            await _navigationService.GoBackToRootAsync();
                        }
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync("Error", "something went wrong. Please try again", "Ok");
                        }
                    }
                    else
                    {
                        ReInitialiseSensor();
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles one scan result. -11 shows an enrolment alert and does not re-arm. -46 and -8
        /// share the "not found" alert and rescan. -19 shows a timeout alert and rescans. 0 looks
        /// up the sensor id. 229 is written only to the local log and every other code also goes to
        /// AppCenter, and both rescan without an alert. The method is async void, so failures are
        /// caught here: any exception shows a generic alert and is logged, and the sensor is not
        /// re-armed.
        /// </summary>
        public async void IdentifyUserId(int result, string sensorId, int matchingScore)
        {
            try
            {
                Logging.LogEvent($"FingerprintSignInOutPage -> IdentifyUserId -> result = {result}");
                switch (result)
                {
                    case -11:
                        await DisplayAlert("Alert", "No fingerprints enrolled, please enrol operatives.", "Ok");
                        break;
                    case -46:
                    case -8:
                        await DisplayAlert("Alert", "Operative not found", "OK");
                        ReInitialiseSensor();
                        break;
                    case -19:
                        await DisplayAlert("Sensor TimeOut", "Fingerprint sensor timed out. Press Ok to rescan", "OK");
                        ReInitialiseSensor();
                        break;
                    case 0:
                        // Stops the sensor before the awaited lookup so no further scan is
                        // produced meanwhile. The second argument is false here, while the
                        // sign-in/out page passes true.
                        DeInit(FingerPrintStatus.onDeINITSensorOnly);
                        OperativeDetailModel user = await _database.GetUserFromFingerprint(sensorId, false);
                        if (user == null)
                        {
                            await DisplayAlert("Alert", "Operative not found", "OK");
                            ReInitialiseSensor();
                            return;
                        }

                        // The match score goes onto the shared sign-in repository before GoToNext.
                        // For evacuation, GoToNext then adds the operative to the same repository.
                        SignInSignOutRepository.GetInstance().FPMatchQuality = matchingScore;
                        GoToNext(user);
                        break;
                    case 229:
                        LocalPropertiesStorage.WriteInLocalLog($"FPUserVerifyPageViewModel -> IdentifyUserId -> Unknown Issue -> result: {result} sensorId: {sensorId}");
                        ReInitialiseSensor();
                        break;
                    default:
                        AppCenterLogging.LogEvent($"FPUserVerifyPageViewModel -> IdentifyUserId -> Error -> result: {result} sensorId: {sensorId} matchingScore: {matchingScore}");
                        LocalPropertiesStorage.WriteInLocalLog($"FPUserVerifyPageViewModel -> IdentifyUserId -> Error -> result: {result} sensorId: {sensorId} matchingScore: {matchingScore}");
                        ReInitialiseSensor();
                        break;
                }
            }
            catch (Exception e)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "An error occured when retrieving the users details, please try again.", "OK");
                AppCenterLogging.LogCrash(e);
                LocalPropertiesStorage.WriteInLocalLog("FPUserVerifyPage -> IdentifyUserId() -> Exception thrown:" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Sets IsAlertVisible for exactly the lifetime of the dialog. The dialogs in GoToNext and
        /// in IdentifyUserId's catch block call _pageDialogService directly and leave the flag
        /// false.
        /// </summary>
        private async Task DisplayAlert(string title, string message, string cancelButton)
        {
            IsAlertVisible = true;
            await _pageDialogService.DisplayAlertAsync(title, message, cancelButton);
            IsAlertVisible = false;
        }

        #region Fingerprint Message Center Subscription methods        

        /// <summary>
        /// With the default onDeINIT, the verify subscription is dropped too, so results are
        /// ignored until RegisterFingerprintMessagingCenter runs again (OnNavigatedTo or a
        /// foreground message). onDeINITSensorOnly only sends the status and keeps listening.
        /// </summary>
        public void DeInit(FingerPrintStatus fingerPrintStatus = FingerPrintStatus.onDeINIT)
        {
            if (fingerPrintStatus == FingerPrintStatus.onDeINIT)
            {
                DeRegisterFingerprintMessagingCenter();
            }
            SendMessage(fingerPrintStatus);
        }

        /// <summary>
        /// This class's own subscriber ignores onINIT; the message only matters to other handlers
        /// of this channel.
        /// </summary>
        public void ReInitialiseSensor()
        {
            SendMessage(FingerPrintStatus.onINIT);
        }

        /// <summary>
        /// The callback is marshalled to the main thread. An identification result that arrives
        /// while App.IsAppInForground is false is dropped, not queued. SensorMessage is accepted
        /// but does nothing.
        /// </summary>
        public void RegisterFingerprintMessagingCenter()
        {
            MessagingCenter.Subscribe<FPVerifyMessage>(this, "FINGERPRINT_VERIFY_MESSAGE", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.fingerPrintStatus)
                    {
                        case FingerPrintStatus.IdentifyUserId:
                            if (App.IsAppInForground)
                            {
                                IdentifyUserId(message.result, message.sensorId, message.FPMatchScore);
                            }
                            break;
                        case FingerPrintStatus.SensorMessage:
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// In the foreground, the sensor is re-armed only when no DisplayAlert dialog is open,
        /// while the verify subscription is always restored. In the background, only the sensor is
        /// stopped and the subscription is then removed explicitly.
        /// </summary>
        public void RegisterLifeCycleMessagingCenter()
        {
            MessagingCenter.Subscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.AppLifeCycleState)
                    {
                        case AppLifeCycleState.FORGROUND:
                            if (IsAlertVisible == false)
                            {
                                ReInitialiseSensor();
                            }
                            RegisterFingerprintMessagingCenter();
                            break;
                        case AppLifeCycleState.BACKGROUND:
                            DeInit(FingerPrintStatus.onDeINITSensorOnly);
                            DeRegisterFingerprintMessagingCenter();
                            break;
                    }
                });
            });
        }

        public void DeRegisterFingerprintMessagingCenter()
        {
            MessagingCenter.Unsubscribe<FPVerifyMessage>(this, "FINGERPRINT_VERIFY_MESSAGE");
        }

        public void DeRegisterLifeCycleMessagingCenter()
        {
            MessagingCenter.Unsubscribe<AppLifeCycleMessage>(this, "AppLifeCycleMessage");
        }
        /// <summary>
        /// Only the status is set on the message; result, sensorId and score are left as the type
        /// initialises them.
        /// </summary>
        private void SendMessage(FingerPrintStatus fingerPrintStatus)
        {
            FPVerifyMessage message = new FPVerifyMessage
            {
                fingerPrintStatus = fingerPrintStatus
            };
            MessagingCenter.Send(message, "FINGERPRINT_VERIFY_MESSAGE");
        }

        #endregion Fingerprint Message Center Subscription methods
        /// <summary>
        /// Undoes OnNavigatedTo's rotation lock on tablets set to automatic orientation and removes
        /// both subscriptions. It sends no sensor status, which is why the cancel, back and
        /// manual-search paths call DeInit first.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(true);
            }
            DeRegisterFingerprintMessagingCenter();
            DeRegisterLifeCycleMessagingCenter();
        }

        /// <summary>
        /// Locks rotation on automatic-orientation tablets, arms the sensor, then picks the mode.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(false);
            }
            try
            {
                // The sensor is armed before the parameter is read, so it runs even if mode
                // selection throws.
                ReInitialiseSensor();
                // Default subtitle; both known modes overwrite it.
                SubTitle = "Sign in or out using your fingerprint";
                // If "Page" yields null, ToString throws and the NullReferenceException catch logs
                // it, leaving fPVerifyFor unchanged.
                var type = parameters["Page"].ToString();
                // This admin flag is cleared every time the page is shown.
                AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
                switch (type)
                {
                    case "Evacuation":
                        fPVerifyFor = FPVerifyFor.EvacuationVerify;
                        // Uses the evacuation type name as the title, falling back to "Evacuation"
                        // when it is null or empty.
                        NavTitle = string.IsNullOrEmpty(EvacuationRepository.GetInstance().EvacuationTypeName) ? "Evacuation" : EvacuationRepository.GetInstance().EvacuationTypeName;
                        SubTitle = "Confirmation";
                        break;
                    case "FailedReportVerify":
                        fPVerifyFor = FPVerifyFor.LogFPReportVerify;
                        SubTitle = "Report a Problem - Reporter Identification";
                        break;
                }
            }
            catch (NullReferenceException e)
            {
                AppCenterLogging.LogCrash(e);
                LocalPropertiesStorage.WriteInLocalLog("FPUserVerifyPageViewModel -> OnNavigatedTo() -> NullReference Exception ->" + e.Message + e.StackTrace);
            }
            catch (Exception e)
            {
                AppCenterLogging.LogCrash(e);
                LocalPropertiesStorage.WriteInLocalLog("FPUserVerifyPageViewModel -> OnNavigatedTo() -> Exception ->" + e.Message + e.StackTrace);
            }
            // Registered after the try block, so both subscriptions exist even when mode setup
            // failed.
            RegisterFingerprintMessagingCenter();
            RegisterLifeCycleMessagingCenter();
        }
    }
}
