/*
 * Runs the fingerprint step of sign-in/out. It arms the scanner with FingerPrintCaptureMessage on
 * "FINGERPRINT_MESSAGE" and receives identification results on the same channel. Each result is
 * handled on the main thread after the sensor is stopped. IdentifyUserId then routes to the
 * unidentified-fingerprint page, the CSCS dual-auth page, the identification page, back one page
 * or back to root. For a matched operative it checks active status, the CSCS card match,
 * facial-recognition enrolment and the FingerOrCSCS setting, in that order. The capture
 * subscription is added on navigation to and on resume, removed on navigation away and on sleep,
 * and renewed after each DisplayAlert.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using Prism.AppModel;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class FingerprintSignInOutPageViewModel : BaseNavigationViewModel, IInitialize, IApplicationLifecycleAware
    {
        /// <summary>
        /// True only while a DisplayAlert dialog or the inactive-operative dialog is awaited. The
        /// -11 enrolment prompt does not set it. OnResume reads it so the sensor is not re-armed
        /// under an open dialog.
        /// </summary>
        public bool IsAlertVisible { get; set; } = false;

        private readonly DatabaseManager _database;
        private readonly SignInSignOutRepository _signInSignOutRepository;
        private readonly DeviceInfoHelper _deviceInfoHelper;

        public FingerprintSignInOutPageViewModel(INavigationService navigationService,
                                                 IPageDialogService pageDialogService,
                                                 IAppSettingsService appSettingsService,
                                                 DatabaseManager databaseManager,
                                                 SignInSignOutRepository signInSignOutRepository,
                                                 DeviceInfoHelper deviceInfoHelper)
                                    : base(navigationService, null, pageDialogService, null, appSettingsService)
        {
            // Unlike the other fingerprint page, the database and sign-in repository come by
            // injection. AppSettingsRepository and ReportFailedSignInOutRepository are still
            // reached through their static instances below.
            _database = databaseManager;
            _signInSignOutRepository = signInSignOutRepository;
            _deviceInfoHelper = deviceInfoHelper;
            AppCenterLogging.LogEvent("FingerprintSignInOutPageViewModel -> Initialising fingerprint sign in/out page");
            LocalPropertiesStorage.WriteInLocalLog("FingerprintSignInOutPageViewModel -> Initialising fingerprint sign in/out page");
        }

        /// <summary>
        /// Only sets the subtitle; the navigation parameters are not read.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            SubTitle = "Sign in or out using your fingerprint";
        }

        /// <summary>
        /// -11 offers enrolment and opens the unidentified page only if Enrol is chosen; Cancel
        /// leaves the sensor un-armed. -46 and -8 go straight to the unidentified page. -19 alerts
        /// and re-arms. 229 and any unlisted code are logged and re-arm without an alert. Any
        /// exception is logged, alerted and sends the user back to root.
        /// </summary>
        public async Task IdentifyUserId(int result, string sensorId, int matchingScore)
        {
            try
            {
                Logging.LogEvent($"FingerprintSignInOutPage -> IdentifyUserId -> result = {result}");
                switch (result)
                {
                    case -11:
                        bool enroll = await PageDialogService.DisplayAlertAsync("Alert", "No fingerprints enrolled, please enrol operatives.", "Enrol", "Cancel");
                        if (enroll)
                        {
                            await GoToUnIdentifiedFingerprintPage();
                        }
                        break;
                    case -46:
                    case -8:
                        await GoToUnIdentifiedFingerprintPage();
                        break;
                    case -19:
                        await DisplayAlert("Sensor TimeOut", "Fingerprint sensor timed out. Press Ok to rescan", "OK");
                        SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
                        break;
                    case 0:
                        // The second argument is true here, while the verify page passes false.
                        OperativeDetailModel user = await _database.GetUserFromFingerprint(sensorId, true);
                        if (user == null)
                        {
                            // When no operative matches, the scan's match score is kept on the
                            // failed-report repository for the unidentified-fingerprint page flow.
                            ReportFailedSignInOutRepository.GetInstance.FPQualityScore = matchingScore;
                            await GoToUnIdentifiedFingerprintPage();
                        }
                        else if (user.is_active == false)
                        {
                            // Set by hand because this dialog uses PageDialogService directly. The
                            // sign-in repository is not updated for an inactive operative.
                            IsAlertVisible = true;
                            await PageDialogService.DisplayAlertAsync("Alert", $"Sorry {user.first_name} {user.last_name} your access rights have been removed. Please see site manager.", "OK");
                            IsAlertVisible = false;
                            await NavigateBackToRoot();
                        }
                        else
                        {
                            string cardNumberIfAavilable = _signInSignOutRepository.CardNumber;
                            // In the CSCS flow, the scanned operative must be the UserID already
                            // held by the repository.
                            bool isFromCSCS = AppSettingsRepository.GetInstance().CurrentFlowProcess == TypeOfFlow.CSCSSignInOut;

                            int cardUserId = _signInSignOutRepository.UserID;
                            // The repository is overwritten only outside the CSCS flow or on a
                            // matching id. For example, with repository UserID 12 and fingerprint
                            // user 15 in the CSCS flow, SetData is skipped, the mismatch alert
                            // shows and the sensor is re-armed.
                            if (!isFromCSCS || cardUserId == user.user_id)
                            {
                                _signInSignOutRepository.SetData(user);
                                _signInSignOutRepository.FPMatchQuality = matchingScore;
                            }
                            // Fetched before branching, but only the FingerOrCSCS branch reads it.
                            var cardUser = await _database.GetCardNumberFromUserId(user.user_id);

                            if (isFromCSCS && !(cardUserId == user.user_id))
                            {
                                await DisplayAlert("Alert", "The given fingerprints do not match those stored for the CSCS card presented.", "OK");
                                SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
                            }
                            else if(AppSettingsRepository.GetInstance().IsFacialRecognition && !(await _database.IsUserHasToken(user.user_id, (int)GeneralToken.FaceTemplateExists)))
                            {
                                await DisplayAlert("Alert", "Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin", "OK");
                                await NavigateBack();
                            }
                            else if (AppSettingsRepository.GetInstance().CSCSSettings == (int)CSCSSignInSettings.FingerOrCSCS)
                            {
                                System.Collections.Generic.List<Database.Tables.TableUserTokens> userTokenList = await _database.GetTblUserTokens(user.user_id, (int)OperativeToken.CSCSToken);
                                // Dual authentication is used only when the operative has at least
                                // one CSCS token row and the card lookup gave a non-empty number.
                                // That number is copied to the repository before the dual-auth
                                // page opens.
                                if (userTokenList.Count > 0 && !string.IsNullOrEmpty(cardUser.token_number))
                                {
                                    _signInSignOutRepository.CardNumber = cardUser.token_number;
                                    await GotoCscsDualAuthPage();
                                }
                                else
                                {
                                    await GotoNextPage();
                                }
                            }
                            else
                            {
                                await GotoNextPage();
                            }
                        }
                        break;
                    case 229:
                        LocalPropertiesStorage.WriteInLocalLog($"FingerprintSignInOutPage -> IdentifyUserId -> Unknown Issue -> result: {result} sensorId: {sensorId}");
                        SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
                        break;
                    default:
                        AppCenterLogging.LogEvent($"FingerprintSignInOutPage -> IdentifyUserId -> Error -> result: {result} sensorId: {sensorId} matchingScore: {matchingScore}");
                        LocalPropertiesStorage.WriteInLocalLog($"FingerprintSignInOutPage -> IdentifyUserId -> Error -> result: {result} sensorId: {sensorId} matchingScore: {matchingScore}");
                        SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
                        break;
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
                await DisplayAlert("Alert", "Something went wrong, please try again.", "OK");
                await NavigateBackToRoot();
            }
        }

        /// <summary>
        /// After the dialog closes, the capture subscription is removed and added again so this
        /// view model is listening when the alert ends. Callers that want a rescan must still send
        /// onINIT themselves.
        /// </summary>
        private async Task DisplayAlert(string title, string message, string cancelButton)
        {
            IsAlertVisible = true;
            await PageDialogService.DisplayAlertAsync(title, message, cancelButton);
            IsAlertVisible = false;
            UnsubscribeFingerPrintCaptureMessageEvents();
            SubscribeFingerPrintCaptureMessageEvents();
        }

        /// <summary>
        /// The retry count is reset only on this path; the dual-auth and unidentified routes leave
        /// it.
        /// </summary>
        private Task<INavigationResult> GotoNextPage()
        {
            AppCenterLogging.LogEvent("FingerprintSignInOutPage -> GotoNextPage");
            LocalPropertiesStorage.SaveFPRetryCount(0);
            return NavigateToPage("IdentificationPage");
        }

        private Task<INavigationResult> GotoCscsDualAuthPage()
        {
            AppCenterLogging.LogEvent("FingerprintSignInOutPage -> GotoCscsDualAuthPage");
            return NavigateToPage("CscsDualAuthPage");
        }

        public Task<INavigationResult> GoToUnIdentifiedFingerprintPage()
        {
            AppCenterLogging.LogEvent("FingerprintSignInOutPage -> GoToUnIdentifiedFingerprintPage");
            return NavigateToPage("UnidentifiedFingerprintPage");
        }

        /// <summary>
        /// Sends onINIT before subscribing to the capture channel. The rotation lock mirrors the
        /// unlock in OnNavigatedFrom.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                _deviceInfoHelper.AllowRotation(false);
            }
            SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
            SubscribeFingerPrintCaptureMessageEvents();
            await Task.Delay(250);
        }

        /// <summary>
        /// Unsubscribes before sending the full onDeINIT, so no result is handled after the page is
        /// left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                _deviceInfoHelper.AllowRotation(true);
            }
            UnsubscribeFingerPrintCaptureMessageEvents();
            SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onDeINIT);
        }

        /// <summary>
        /// Only the status is set; the send is logged through Logging before going out on the
        /// shared channel.
        /// </summary>
        private void SendFingerPrintCaptureMessageEvent(FingerPrintStatus fingerPrintStatus)
        {
            FingerPrintCaptureMessage message = new FingerPrintCaptureMessage
            {
                fingerPrintStatus = fingerPrintStatus
            };
            Logging.LogEvent("FingerprintSignInOutPageViewModel -> Sending FingerPrintCaptureMessage");
            MessagingCenter.Send(message, "FINGERPRINT_MESSAGE");
        }

        public void SubscribeFingerPrintCaptureMessageEvents()
        {
            MessagingCenter.Subscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE", FingerPrintCaptureMessageEventHandler);
        }

        public void UnsubscribeFingerPrintCaptureMessageEvents()
        {
            MessagingCenter.Unsubscribe<FingerPrintCaptureMessage>(this, "FINGERPRINT_MESSAGE");
        }

        /// <summary>
        /// Results are processed on the main thread with IsBusy true. The sensor is stopped first
        /// (sensor only) so no second scan arrives while IdentifyUserId awaits. Because
        /// IdentifyUserId catches its own exceptions, IsBusy is cleared after it returns.
        /// SensorMessage is accepted and ignored.
        /// </summary>
        private async void FingerPrintCaptureMessageEventHandler(FingerPrintCaptureMessage message)
        {
            switch (message.fingerPrintStatus)
            {
                case FingerPrintStatus.IdentifyUserId:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IsBusy = true;
                        SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onDeINITSensorOnly);
                        await IdentifyUserId(message.result, message.sensorId, message.FPMatchScore);
                        IsBusy = false;
                    });

                    break;
                case FingerPrintStatus.SensorMessage:
                    break;
            }
        }

        /// <summary>
        /// Called from Prism's IApplicationLifecycleAware. With a dialog open nothing happens here,
        /// and DisplayAlert restores the subscription when the dialog closes.
        /// </summary>
        public void OnResume()
        {
            if (IsAlertVisible == false)
            {
                SubscribeFingerPrintCaptureMessageEvents();
                SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onINIT);
            }
        }

        /// <summary>
        /// Stops listening first, then stops only the sensor.
        /// </summary>
        public void OnSleep()
        {
            UnsubscribeFingerPrintCaptureMessageEvents();
            SendFingerPrintCaptureMessageEvent(FingerPrintStatus.onDeINITSensorOnly);
        }
    }
}
