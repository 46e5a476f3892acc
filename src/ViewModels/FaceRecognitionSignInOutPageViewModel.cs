/*
 * Runs a camera-based sign-in or sign-out. On arrival the page works through a chain of gate
 * checks: device support, the facial recognition setting, resolving the user from the device's
 * manual sign-in token, GPS, and the project perimeter. It then starts the camera and listens for
 * capture-status messages. When the camera reports it is verifying, a one-second timer runs
 * PrepareSignInOut. That method compares the captured photo with the stored face template, or
 * takes the offline path, and then either completes through SignInOutUtil or files a failed record
 * for manual approval. SignInOutUtil answers through OnSuccess or OnFailure, and the shared
 * repositories carry user, photo and failure data between these steps until OnNavigatedFrom resets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Syrovex.Core;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using Prism.Common;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Services;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Implements ISignInOutCallback so the SignInOutUtil built in the constructor with this
    /// instance can report the outcome of the final time update back through OnSuccess and
    /// OnFailure.
    /// </summary>
    public class FaceRecognitionSignInOutPageViewModel :
        BaseCameraViewModel,
        IInitialize,
        ISignInOutCallback
    {
        private readonly DatabaseManager _database;
        private readonly IGeoLocationService _geoLocationService;
        private readonly IFacialRecognitionService _facialRecognitionService;
        private readonly SignInOutUtil _signInOutUtil;
        private readonly SignInSignOutRepository _signInSignOutRepository;
        private readonly IFaceRecognitionSignInOutService _faceRecognitionSignInOutService;
        private readonly ReportFailedSignInOutRepository _failedSignInOutRepository;
        private readonly DeviceInfoHelper _deviceInfoHelper;
        private readonly IDynamicAlertService _dynamicAlert;
        private const string inOutText = "Facial Recognition";
        /// <summary>
        /// Guards the one-second finish timer so that repeated VerifyingImage messages start it
        /// only once. StopTimerIfStarted clears it, which allows a new timer to start later.
        /// </summary>
        private bool _isTimerStarted;
        /// <summary>
        /// Subscription of the pending finish timer. Disposing it before the second elapses stops
        /// PrepareSignInOut from being run.
        /// </summary>
        private IDisposable _disposable;
        /// <summary>
        /// Collects bypass flags for one attempt. Whichever of the three ...ForAlert methods runs
        /// first creates it, and it is only written to the database in OnSuccess through
        /// SaveDataForAlert.
        /// </summary>
        private TimeLogsFacialRecognitionModel _timeLogsFacialRecognitionModel;
        private bool _isVisibleCancelAndBackButtons;
        /// <summary>
        /// Set by CheckQualificationsForExpiry. While it is true, OnNavigatedFrom keeps
        /// Constants.IsFaceTemplateHomePage as it is when moving to the qualification popup or the
        /// PIN page.
        /// </summary>
        private bool _isCertificateExpired;
        /// <summary>
        /// Backs IsFinish. It is set when the camera reaches VerifyingImage and cleared by
        /// FinishSignInOutPreparing, so PrepareSignInOut completes a sign-in/out only while it is
        /// true.
        /// </summary>
        private bool _isFinish;
        private bool _isVerifying;
        private string _verifyingMessage;
        /// <summary>
        /// Set when the match returned no result. ProceedWithUnsuccessfulFaceRecognitionMatch then
        /// shows the no-response message instead of the failed-match one, and clears the flag on
        /// that branch after navigating back.
        /// </summary>
        private bool HasFailedToReachServer = false;

        public bool IsFinish
        {
            get => _isFinish;
            set => SetProperty(ref _isFinish, value);
        }

        public bool IsCaptureButtonEnable { get; set; } = false;

        public bool IsVisibleCancelAndBackButtons
        {
            get => _isVisibleCancelAndBackButtons;
            set => SetProperty(ref _isVisibleCancelAndBackButtons, value);
        }

        public bool IsVerifying
        {
            get => _isVerifying;
            set => SetProperty(ref _isVerifying, value);
        }

        public string VerifyingMessage
        {
            get => _verifyingMessage;
            set => SetProperty(ref _verifyingMessage, value);
        }

        public string CameraButtonName { get; } = "";
        public string CompleteButtonName { get; } = "";
        public bool IsCaptureButton { get; } = false;

        /// <summary>
        /// Passes null for two base dependencies and 0 as the last base argument. The failed
        /// sign-in/out repository is taken from its shared instance rather than injected.
        /// </summary>
        public FaceRecognitionSignInOutPageViewModel(
           INavigationService navigationService,
           DatabaseManager databaseManager,
           IPageDialogService pageDialogService,
           IAppSettingsService appSettingsService,
           ICustomCamera customCamera,
           IFacialRecognitionService facialRecognitionService,
           IGeoLocationService geoLocationService,
           IFaceRecognitionSignInOutService faceRecognitionSignInOutService,
           IDynamicAlertService dynamicAlert,
           SignInSignOutRepository signInSignOutRepository,
           DeviceInfoHelper deviceInfoHelper) : base(navigationService, databaseManager,
            null, pageDialogService, null, appSettingsService, 0)
        {
            _database = databaseManager;
            _customCamera = customCamera;
            _facialRecognitionService = facialRecognitionService;
            _geoLocationService = geoLocationService;
            _faceRecognitionSignInOutService = faceRecognitionSignInOutService;
            _dynamicAlert = dynamicAlert;
            // SignInOutUtil receives this view model as its callback, which is how OnSuccess and
            // OnFailure get called after the time update.
            _signInOutUtil = new SignInOutUtil(this, _database, _geoLocationService, signInSignOutRepository);
            _signInSignOutRepository = signInSignOutRepository;
            _deviceInfoHelper = deviceInfoHelper;

            _failedSignInOutRepository = ReportFailedSignInOutRepository.GetInstance;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Back and cancel are hidden whenever facial recognition is enabled, and shown only
            // when it is off.
            IsCancelButtonVisible = IsBackButtonVisible = !AppSettingsService.IsFacialRecognition;
            SubTitle = "Place your face in front of the camera to Sign In/Out using Facial Recognition";
            CaptureImage = _signInSignOutRepository.ProfilePhoto;
        }

        protected override Task BackButtonClicked()
        {
            // Stops the pending timer first so PrepareSignInOut is not run after leaving. The
            // captured photo is cleared so that a later attempt does not reuse it.
            StopTimerIfStarted();
            _signInSignOutRepository.SignInOutPhoto = null;

            return base.BackButtonClicked();
        }

        protected override Task CancelButtonClicked()
        {
            StopTimerIfStarted();

            return base.CancelButtonClicked();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Stops further camera status messages from reaching this instance, so a late
            // VerifyingImage cannot restart the timer after the page is gone.
            MessagingCenter.Unsubscribe<CameraCaptureMessage>(this, "PhotoClicked");

            _customCamera.CloseCamera();
            _customCamera.ResetCamera();
            StopTimerIfStarted();

            LocalPropertiesStorage.isFaceRecPage = false;

            // When an expired certificate was found, the face template home page flag is kept so
            // that the qualification path still holds when the flow returns.
            if (_isCertificateExpired == false)
            {
                Constants.IsFaceTemplateHomePage = false;
            }

            // These targets are steps within the same attempt. Returning here keeps rotation
            // locked and leaves the user, photo and failure repositories intact until the flow
            // comes back.
            parameters.TryGetValue("NavigatedToPage", out string existingPage);
            switch (existingPage)
            {
                case "QualificationPopupView":
                case "PinNumberInputPage":
                case "FaceRecognitionSignInOutPage":
                    return;
            }

            // Re-enables the rotation that OnNavigatedTo disabled for tablets with automatic
            // orientation.
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                _deviceInfoHelper.AllowRotation(true);
            }

            _signInSignOutRepository.Reset();
            UserEnrolmentRepository.GetInstance().Reset();
            EvacuationRepository.GetInstance().Reset();
            _failedSignInOutRepository.Reset();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {           
            base.OnNavigatedTo(parameters);

            // Coming back from the PIN page means CompleteSignInOut sent the user there after an
            // expired qualification. The sign-in time is written and synced straight away, without
            // repeating the camera steps.
            parameters.TryGetValue("NavigatedFromPage", out string navigatedFromPage);
            switch (navigatedFromPage)
            {
                case "PinNumberInputPage":
                    await _signInOutUtil.UpdateOnSignInTime();
                    await SyncDataForMobile();
                    return;
                // Coming back from the popup or from this page itself skips all the setup below,
                // so the camera is not started or subscribed a second time.
                case "FaceRecognitionSignInOutPage":
                case "QualificationPopupView":
                    return;
            }

            // Set only on a fresh arrival, after the early returns above. OnNavigatedFrom clears
            // it again.
            LocalPropertiesStorage.isFaceRecPage = true;

            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(false);
            }

            // A face detection count of 0 is treated as the device not supporting face detection,
            // and the attempt ends there.
            if (AppSettingsService.NumberOfFaceDetection == 0)
            {
                Logging.LogEvent("This device is not compatible with Facial Recognition");
                await ShowMessageAndReturnToHomepage("This device is not compatible with Facial Recognition", alertTitle: "Camera not supported!", alertIcon: IconType.RedCross);
                
                return;
            }

            // Sign in or out using Facial Recognition is not allowed
            if (!AppSettingsService.IsFacialRecognition)
            {
                Logging.LogEvent("You can't Sign in/out with Facial Recognition. Please, contact your support manager!");
                await ShowMessageAndReturnToHomepage("You can't Sign in/out with Facial Recognition. Please, contact your support manager!");
                
                return;
            }
            
            // Get user info when sign in
            if (_signInSignOutRepository.UserID <= 0)
            {
                var manualSignInToken = await GetManualSignInTokenForSingleDevice();

                if (manualSignInToken == null)
                {
                    Logging.LogEvent("Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin");
                    await ShowMessageAndReturnToHomepage("Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin", alertIcon: IconType.OrangeExclamation);

                    return;
                }
                
                var operativeDetail = await _database.GetUserById(manualSignInToken.user_id);
                _signInSignOutRepository.SetData(operativeDetail);
            }
            
            // Operative can't Sign in/out if GPS is not turned on and project requires GPS location
            if (_geoLocationService.IsLocationOn() == false
                && AppSettingsRepository.GetInstance().IsGpsRequired == true)
            {
                Logging.LogEvent("You need to enable GPS access to be able to sign in or out using Facial Recognition");
                await ShowMessageAndReturnToHomepage("You need to enable GPS access to be able to sign in or out using Facial Recognition");
                
                return;
            }

            // Check whether bypass GPS is allowed when GPS is turned on
            if (_geoLocationService.IsLocationOn())
            {
                // Outside the perimeter without a GPS bypass, the attempt is filed as failed with
                // a match of 0, a warning is shown, and the user is sent back. Each condition here
                // awaits the bypass setting and the perimeter check again.
                if ((await _faceRecognitionSignInOutService.IsBypassGps() == false) 
                    && await IsInsidePerimeter() == false)
                {
                    //analytics
                    LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> OnNavigatedTo() -> Device is outside perimeter");
                    AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> OnNavigatedTo() -> Device is outside perimeter");

                    var operativeDetail = await _database.GetUserById(_signInSignOutRepository.UserID);
                    // The failure record needs the user's details, so the user is loaded again by
                    // the repository's UserID.
                    SetOperativeToFailedRepository(operativeDetail);
                    await ReportFailedFacialRecognition("GPS Location outside the perimeter", 0);
                    await _dynamicAlert.ShowIconDialog("Warning", "You are attempting to Sign In/Out outside of the perimeter of the project. Please try again or contact your system admin", IconType.OrangeExclamation);
                    await NavigateBackToRoot();

                    return;
                }
               
                // With a GPS bypass, the user may continue from outside the perimeter. On tablets
                // the warning is informational only and the flow goes on; on phones the user must
                // confirm or is sent back.
                if ((await _faceRecognitionSignInOutService.IsBypassGps())
                    && await IsInsidePerimeter() == false)
                {
                    if (IsTablet)
                    {
                        await _dynamicAlert.ShowIconDialog("Warning", "You are outside the project perimeters. Continue with Facial Recognition as normal to continue or do not place face in front of the camera to cancel", IconType.OrangeExclamation);
                    }
                    else
                    {
                        var isConfirmed = await PageDialogService.DisplayAlertAsync("Warning",
                        "You are outside the project perimeters. Are you sure you want to continue?", "Yes", "No");

                        if (!isConfirmed)
                        {
                            await NavigateBackToRoot();
                            return;
                        }
                    }
                    
                    // This is async void and is not awaited, so camera start below continues while
                    // it loads the user and marks the GPS bypass on the time log model.
                    ProceedWithGpsBypassForAlert();
                }
            }

            //start camera
            ShowCountdownTimer(_isFaceDetection: true, isEnrollment: false);

            MessagingCenter.Send(new CameraCaptureInitMessage(), "InitCamera");

            // Each status message is handled on the main thread, where the bound properties
            // change. DetectingImage shows the verifying overlay and later stages only update its
            // text.
            MessagingCenter.Subscribe<CameraCaptureMessage>(this, "PhotoClicked",message => 
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (message.CameraMessageStatus)
                    {
                        case CameraStatus.DetectingImage:
                            IsVerifying = true;
                            VerifyingMessage = "Detecting Image... Please Wait";
                            break;
                        case CameraStatus.ProcessingImage:
                            VerifyingMessage = "Processing Image... Please Wait";
                            break;
                        case CameraStatus.PreparingImage:
                            VerifyingMessage = "Preparing Image... Please Wait";
                            break;
                        // VerifyingImage marks the capture as finished and records that a face was
                        // detected. It then calls StartTimer, which runs the induction checks and
                        // eventually schedules PrepareSignInOut.
                        case CameraStatus.VerifyingImage:
                            Logging.LogEvent("");
                            VerifyingMessage = "Verifying Image... Please Wait";
                            IsFinish = true;
                            _faceDetected = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Logging.LogEvent("");
                                StartTimer();
                            });
                            break;
                    }
                });
            }, null);

            StartLoading(false);
        }

        /// <summary>
        /// Runs once when the finish timer fires. The checks happen in this order: stored face
        /// template, inactive user, missing capture, missing user. Then comes either the offline
        /// path or a server match, whose outcome decides between completing, completing with a
        /// recorded threshold bypass, or filing a failure.
        /// </summary>
        private async void PrepareSignInOut()
        {
            var faceRecognitionToken = await GetFaceRecognitionToken(_signInSignOutRepository.UserID);
            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> PrepareSignInOut() -> User FaceRec token recieved");
            AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> User FaceRec token recieved");

            if (faceRecognitionToken == null)
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> PrepareSignInOut() -> User doesn't have a FR template");
                AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> User doesn't have a FR template");

                await ShowMessageAndReturnToHomepage("Facial Recognition is turned on, please enrol a Face Template and try again. Contact your system admin", alertIcon: IconType.OrangeExclamation);

                return;
            }

            var userExistedPhoto = faceRecognitionToken.token_data;
            var photoFromCamera = _signInSignOutRepository.SignInOutPhoto;
            
            //Checking for dormant users
            var operativeDetail = await _database.GetUserById(_signInSignOutRepository.UserID);
            // The inactive-user check runs before the null check and only applies when a user
            // record was found. A null user falls through to the check further down.
            if (operativeDetail != null && !operativeDetail.is_active)
            {
                AppCenterLogging.LogEvent("FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> Sorry {0} {1} your access rights have been removed. Please see site manager. Operative Name: " + operativeDetail.first_name + " " + operativeDetail.last_name);

                await ShowMessageAndReturnToHomepage($"Sorry {operativeDetail.first_name} {operativeDetail.last_name} your access rights have been removed. Please see site manager.");
                
                return;        
            }

            if (photoFromCamera == null)
            {
                await ShowMessageAndReturnToHomepage($"Camera failed, please try again");

                return;
            }

            if (operativeDetail == null)
            {
                await ShowMessageAndReturnToHomepage("User details could not be found. Please contact your system admin", alertIcon: IconType.OrangeExclamation);

                return;
            }

            // The capture is stored both on the user record, where SetOperativeToFailedRepository
            // takes it as the failure photo, and on the repository.
            operativeDetail.login_image = photoFromCamera;
            _signInSignOutRepository.SignInOutPhoto = photoFromCamera;

            // When offline, the server match is skipped. ProceedWhenOffline chooses between a
            // threshold bypass and manual approval.
            if (_deviceInfoHelper.IsDeviceConnected == false)
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> PrepareSignInOut() -> Device offline proceeding when offline.... checking the bypass threshold");
                AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> Device offline proceeding when offline... checking the bypass threshold");
                IsVerifying = false;

                await ProceedWhenOffline(operativeDetail, "Offline");

                return;
            }

            var facialRecognitionResult = await GetFacialRecognitionMatchResult(userExistedPhoto, photoFromCamera);
            IsVerifying = false;

            // A null result means the server could not be reached, either because the match
            // returned nothing or because it threw without a bypass. It is filed as failed with a
            // match of 0.
            if (facialRecognitionResult == null)
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> PrepareSignInOut() -> Failed to reach the server");
                AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> Failed to reach server");
                HasFailedToReachServer = true;

                await ProceedWithUnsuccessfulFaceRecognitionMatch(operativeDetail, "Failed to reach the server", 0);

                return;
            }

            // A failed match with a threshold bypass records the score, cast to int, for the time
            // log. It does not return, so the flow falls through to completion as if the match had
            // succeeded.
            if (!facialRecognitionResult.Success && facialRecognitionResult.IsThresholdBypass)
            {
                ProceedWithThresholdForAlert((int)facialRecognitionResult.Threshold, _signInSignOutRepository.IsSignInItem);
            }
            
            // A failed match without a bypass is filed with the first error message and the score
            // as its match percent.
            if (!facialRecognitionResult.Success && !facialRecognitionResult.IsThresholdBypass)
            {
                await ProceedWithUnsuccessfulFaceRecognitionMatch(operativeDetail, facialRecognitionResult.Errors.First(), (int)facialRecognitionResult.Threshold);
                return;
            }
            
            // The timer has already fired at this point. Disposing it resets _isTimerStarted so
            // that a later capture can start a new one.
            StopTimerIfStarted();

            // Completion only happens after a VerifyingImage message. A running data sync sends
            // the user back to the homepage instead of writing the sign-in/out.
            if (IsFinish)
            {
                if (LocalPropertiesStorage.GetIsSyncRunning())
                {
                    AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> PrepareSignInOut() -> Sync in Progress");
                    await ShowMessageAndReturnToHomepage("Data sync in progress... please wait for sync to complete.", alertTitle: "Sync In Progress", alertIcon: IconType.OrangeExclamation);
                    return;
                }
                FinishSignInOutPreparing();
            }
        }

        /// <summary>
        /// Clears IsFinish before completing, so the same verified capture is not completed twice.
        /// </summary>
        private void FinishSignInOutPreparing()
        {
            IsFinish = false;

            CompleteSignInOut();
        }

        /// <summary>
        /// For a sign-in, qualifications are checked only when the face template home page flag is
        /// set and checking is enabled. An expired qualification in PIN mode sends the user to the
        /// PIN page, and OnNavigatedTo writes the sign-in on return. Otherwise the sign-in or
        /// sign-out time is written through SignInOutUtil, whose outcome arrives in OnSuccess or
        /// OnFailure, and the data is synced.
        /// </summary>
        private async void CompleteSignInOut()
        {
            if (_signInSignOutRepository.IsSignInItem)
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> CompleteSignInOut() -> Checking qualifications....");
                AppCenterLogging.LogEvent($"FaceRec -> CompleteSignInOut() -> Checking qualifications....");

                if (Constants.IsFaceTemplateHomePage && AppSettingsService.CheckQualifications > 0)
                {
                    bool isqualificationExpired = await CheckQualificationsForExpiry();

                    if (isqualificationExpired && AppSettingsService.CheckQualifications == (int)Enums.CheckQualifications.WithPin)
                    {
                        await NavigateToPage("PinNumberInputPage?Page=Identification");
                        return;
                    }
                }

                await _signInOutUtil.UpdateOnSignInTime();
                await SyncDataForMobile();

                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> CompleteSignInOut() -> About to update sign in time");
                AppCenterLogging.LogEvent($"FaceRec -> CompleteSignInOut() -> About to update sign in time");
            }
            else
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> CompleteSignInOut() -> About to update sign out time");
                AppCenterLogging.LogEvent($"FaceRec -> CompleteSignInOut() -> About to update sign out time");

                await _signInOutUtil.UpdateOnSignOutTime();
                await SyncDataForMobile();
            }

            // Cleared after either the sign-in or the sign-out update and sync.
            Constants.IsFaceTemplateHomePage = false;
        }

        /// <summary>
        /// Returns the service result, a built bypass result, or null. A failed match becomes a
        /// bypass result carrying the real score when the project allows threshold bypass. A null
        /// from MatchFaces is returned unchanged, and the caller treats it as an unreachable
        /// server.
        /// </summary>
        private async Task<FacialRecognitionResult> GetFacialRecognitionMatchResult(byte[] sourceImage, byte[] targetImage)
        {
            try
            {
                Logging.LogEvent("Getting project settings");
                var faceRecognitionSettings = await _faceRecognitionSignInOutService.GetProjectSettings();
                // The stored template is the source and the camera capture is the target, matched
                // against the project's threshold percentage.
                var faceRecognitionMatchResult = await _facialRecognitionService.MatchFaces(
                sourceImage,
                targetImage,
                faceRecognitionSettings.facial_recognition_threshold_percentage);

                var isBypassThreshold = await _faceRecognitionSignInOutService.IsBypassThreshold();

                if ((faceRecognitionMatchResult != null && !faceRecognitionMatchResult.Success) & isBypassThreshold)
                {
                    return new FacialRecognitionResult
                    {
                        Success = false,
                        Errors = new string[] { "Threshold bypassed!" },
                        Threshold = faceRecognitionMatchResult.Threshold,
                        IsThresholdBypass = true,
                    };
                }

                return faceRecognitionMatchResult;
            }
            catch (Exception ex)
            {
                LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> GetFacialRecognitionMatchResult() -> Failed + {ex.Message}");
                AppCenterLogging.LogEvent($"FaceRec -> GetFacialRecognitionMatchResult() -> Failed");

                // The bypass lookup is guarded as well. If it also throws, bypass counts as off
                // and null is returned, which files a server failure.
                bool isBypassThreshold;
                try
                {
                    isBypassThreshold = await _faceRecognitionSignInOutService.IsBypassThreshold();
                }
                catch (Exception)
                {
                    isBypassThreshold = false;
                }

                if (!isBypassThreshold)
                {
                    return null;
                }

                // No Threshold is set on this result, so the score the caller records is the
                // type's default.
                return new FacialRecognitionResult
                {
                    Success = false,
                    Errors = new string[] { "Threshold bypassed!" },
                    IsThresholdBypass = true
                };
            }
        }

        /// <summary>
        /// Looks up a basic sign-in token whose token number is this device's id. The first match
        /// identifies the user, and null means none exists.
        /// </summary>
        private async Task<TableUserTokens> GetManualSignInTokenForSingleDevice()
        {
            var manualSignInTokenForSingleDevice = await _database.GetTokenByTokenNumberAndTokenType(LocalPropertiesStorage.GetDeviceId().ToString(), (int)Enums.TokenType.BasicSignInSignOut);
            return manualSignInTokenForSingleDevice.FirstOrDefault();
        }

        /// <summary>
        /// Gets the user's first facial recognition token, or null when no template is enrolled.
        /// Its token_data is the reference image for matching.
        /// </summary>
        private async Task<TableUserTokens> GetFaceRecognitionToken(int userId)
        {
            var faceRecognitionToken = await _database.GetUserTokensByType(userId, (int)Enums.TokenType.FacialRecognitionSignInSignOut);
            return faceRecognitionToken.FirstOrDefault();
        }

        /// <summary>
        /// Files the failure record before showing any message. The dialog text depends on
        /// HasFailedToReachServer, and the flag is reset only after the no-response branch has
        /// navigated back.
        /// </summary>
        private async Task ProceedWithUnsuccessfulFaceRecognitionMatch(OperativeDetailModel operativeDetail, string error, int threshold)
        {
            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> ProceedWithUnsuccessfulFaceRecognitionMatch() -> Reporting unsuccessful login");
            AppCenterLogging.LogEvent($"FaceRec -> ProceedWithUnsuccessfulFaceRecognitionMatch() -> Reporting unsuccessful login");

            SetOperativeToFailedRepository(operativeDetail);
            await ReportFailedFacialRecognition(error, threshold);
            
            if (HasFailedToReachServer)
            {
                await _dynamicAlert.ShowIconDialog("Alert", "Device is unable to verify the image, could not receive a response from the server at this time. The record will be sent for manual approval", IconType.OrangeExclamation);
                await NavigateBackToRoot();
                HasFailedToReachServer = false;
            }
            else
            {
                await _dynamicAlert.ShowIconDialog("Alert", "Face Recognition has failed, you have been signed in, pending approval.", IconType.OrangeExclamation);
                await NavigateBackToRoot();
            }
        }

        /// <summary>
        /// With a threshold bypass, the offline flag is noted for the time log and the sign-in/out
        /// completes without any match. Otherwise a failed record with the given reason and a match
        /// of 0 is sent for manual approval.
        /// </summary>
        private async Task ProceedWhenOffline(OperativeDetailModel operativeDetail, string error)
        {
            // proceed operation with threshold when device is offline
            var isBypassThreshold = await _faceRecognitionSignInOutService.IsBypassThreshold();
            if (isBypassThreshold)
            {
                ProceedWithOfflineForAlert(_signInSignOutRepository.IsSignInItem);
                FinishSignInOutPreparing();
            }
            else
            {
                SetOperativeToFailedRepository(operativeDetail);
                await ReportFailedFacialRecognition(error, 0);
                await _dynamicAlert.ShowIconDialog("Alert", "Device is currently offline. The record will be sent for manual approval", IconType.OrangeExclamation);
                await NavigateBackToRoot();
            }
        }

        /// <summary>
        /// Fills the shared failed repository with the reason, the score, the facial recognition
        /// token type and a retry count of 0. The callers first set the user and photo through
        /// SetOperativeToFailedRepository, and only then does the static save run.
        /// </summary>
        private async Task ReportFailedFacialRecognition(string error, int threshold)
        {
            _failedSignInOutRepository.FaceRecognitionMatchPercent = threshold;
            _failedSignInOutRepository.FaceRecognitionFailReason = error;
            _failedSignInOutRepository.FailedTokenTypeId = (int)Enums.TokenType.FacialRecognitionSignInSignOut;
            _failedSignInOutRepository.FailedIdentRetryCount = 0;

            await SignInOutUtil.SaveDataForFailedSignInOut();

            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> ReportFailedFacialRecognition() -> Saved data for failed FR");
            AppCenterLogging.LogEvent($"FaceRec -> ReportFailedFacialRecognition() -> Saved data for failed FR");
        }

        /// <summary>
        /// These three methods all create the shared time log model on first use, so flags from
        /// several bypasses in one attempt accumulate. For example, a GPS bypass on sign-in
        /// followed by a threshold bypass sets both login_is_gps_bypassed and login_match with
        /// login_is_threshold_bypassed.
        /// </summary>
        private void ProceedWithOfflineForAlert(bool isSignInItem)
        {
            if (_timeLogsFacialRecognitionModel == null)
            {
                _timeLogsFacialRecognitionModel = new TimeLogsFacialRecognitionModel();
            }

            if (isSignInItem)
            {
                _timeLogsFacialRecognitionModel.login_is_offline = true;
            }
            else
            {
                _timeLogsFacialRecognitionModel.logoff_is_offline = true;
            }
        }

        /// <summary>
        /// Records the score and the bypass flag on the login side for a sign-in, or on the logoff
        /// side for a sign-out.
        /// </summary>
        private void ProceedWithThresholdForAlert(int threshold, bool isSignInItem)
        {
            if (_timeLogsFacialRecognitionModel == null)
            {
                _timeLogsFacialRecognitionModel = new TimeLogsFacialRecognitionModel();
            }

            if (isSignInItem)
            {
                _timeLogsFacialRecognitionModel.login_match = threshold;
                _timeLogsFacialRecognitionModel.login_is_threshold_bypassed = true;
            }
            else
            {
                _timeLogsFacialRecognitionModel.logoff_match = threshold;
                _timeLogsFacialRecognitionModel.logoff_is_threshold_bypassed = true;
            }
        }

        /// <summary>
        /// Unlike the other two, this method takes the sign-in/out side from the user record loaded
        /// from the database, not from the repository's IsSignInItem.
        /// </summary>
        private async void ProceedWithGpsBypassForAlert()
        {
            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> ProceedWithGpsBypassForAlert() -> Getting user info");
            AppCenterLogging.LogEvent($"FaceRec -> ProceedWithGpsBypassForAlert() -> Getting user info");

            var operativeDetail = await _database.GetUserById(_signInSignOutRepository.UserID);

            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> ProceedWithGpsBypassForAlert() -> Retrieved user info");
            AppCenterLogging.LogEvent($"FaceRec -> ProceedWithGpsBypassForAlert() -> Retrieved user info");

            if (_timeLogsFacialRecognitionModel == null)
            {
                _timeLogsFacialRecognitionModel = new TimeLogsFacialRecognitionModel();
            }

            if (operativeDetail.IsSignInItem)
            {
                _timeLogsFacialRecognitionModel.login_is_gps_bypassed = true;
            }
            else
            {
                _timeLogsFacialRecognitionModel.logoff_is_gps_bypassed = true;
            }
        }

        /// <summary>
        /// Writes nothing when no bypass happened. If the latest time log already has a facial
        /// recognition row, only its logoff fields are overwritten and updated. Otherwise the model
        /// is inserted with time_id set to that log id. Example: a sign-in with a GPS bypass
        /// inserts a row with login_is_gps_bypassed; a later offline sign-out against the same
        /// latest log id sets logoff_is_offline on that row.
        /// </summary>
        private async Task SaveDataForAlert()
        {
            if (_timeLogsFacialRecognitionModel != null)
            {
                var latestUserTimeLogId = await _database.GetLatestTimeLogIdByUserId(_signInSignOutRepository.UserID);
                var existedFacialRecognitionTimeLogModel = await _database.GetTblTimeLogsFacialRecognition(latestUserTimeLogId);

                if (existedFacialRecognitionTimeLogModel != null)
                {
                    existedFacialRecognitionTimeLogModel.logoff_match = _timeLogsFacialRecognitionModel.logoff_match;
                    existedFacialRecognitionTimeLogModel.logoff_is_threshold_bypassed = _timeLogsFacialRecognitionModel.logoff_is_threshold_bypassed;
                    existedFacialRecognitionTimeLogModel.logoff_is_gps_bypassed = _timeLogsFacialRecognitionModel.logoff_is_gps_bypassed;
                    existedFacialRecognitionTimeLogModel.logoff_is_offline = _timeLogsFacialRecognitionModel.logoff_is_offline;

                    await _database.UpdateTimeLogFacialRecognition(existedFacialRecognitionTimeLogModel);
                }
                else
                {
                    _timeLogsFacialRecognitionModel.time_id = latestUserTimeLogId;
                    await _database.InsertData(_timeLogsFacialRecognitionModel);
                }
            }
        }

        /// <summary>
        /// Called by SignInOutUtil after a successful time update. The logged location falls back
        /// to the configured project location when no override is set. Bypass flags are saved
        /// before the database is marked as changed, then the success dialog is shown with 2 as its
        /// display time and the user returns to the root page.
        /// </summary>
        public async void OnSuccess()
        {
            AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> OnSuccess()");

            var locationId = _signInSignOutRepository.LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id;
            var message = _signInSignOutRepository.IsSignInItem ? "Sign in" : "Sign out";

            LocalPropertiesStorage.WriteInLocalLog($"{NavTitle} {message} completed for UserGuid: {_signInSignOutRepository.UserGuidHex.GetHyphenSeparatedHexGuid()} , Name: {_signInSignOutRepository.FirstName} {_signInSignOutRepository.SecondName}, SupplierId: {_signInSignOutRepository.SupplierID}, SupplierName: {_signInSignOutRepository.SupplierName}, LocationId: {locationId}, ZoneId: {AppSettingsService.LocationDetails.zone_id}, WbsTypeId: {_signInSignOutRepository.WBSId}, TokenTypeId: {_signInSignOutRepository.TokenTypeId}, FPMatchScore: {_signInSignOutRepository.FPMatchQuality}");

            await SaveDataForAlert();

            LocalPropertiesStorage.SaveIsDBHasChanges(true);

            await _dynamicAlert.ShowIconDialog($"{message} successful", "", IconType.GreenTick, true, 2);
            await NavigateBackToRoot();
        }

        /// <summary>
        /// Shows the given message with a red cross and returns to the root page. Nothing is
        /// written to the failed repository or the time log here.
        /// </summary>
        public async void OnFailure(SignInOutErrorEnum errorEnum, string message)
        {
            LocalPropertiesStorage.WriteInLocalLog($"{NavTitle} Facial Recognition failed for User : {_signInSignOutRepository.FirstName} {_signInSignOutRepository.SecondName}");
            AppCenterLogging.LogEvent($"FaceRecognitionSignInOutPageViewModel -> OnFailure -> {NavTitle} Facial Recognition failed for User : {_signInSignOutRepository.FirstName} {_signInSignOutRepository.SecondName}");

            IsFinish = true;
            await _dynamicAlert.ShowIconDialog("Alert", message, IconType.RedCross);
            await NavigateBackToRoot();
        }

        /// <summary>
        /// Called on VerifyingImage. When multi-project sign-in is enabled and the database reports
        /// many locations, the online induction check is skipped. Otherwise a pending induction
        /// blocks unless pending users are allowed, and a rejected one always blocks; a state
        /// without a value lets the attempt continue. Either way the timer fires once after one
        /// second and runs PrepareSignInOut on the main thread.
        /// </summary>
        private async void StartTimer()
        {
            // Multi-project sign in skips the online induction check
            if (AppSettingsService.MultiProjectSignIn.Equals(MultiProjectSignIn.Enabled) && await _database.HasManyLocations())
            {
                if (!_isTimerStarted)
                {
                    Logging.LogEvent("Timer Started");
                    _isTimerStarted = true;
                    LocalPropertiesStorage.WriteInLocalLog("Start sign-in/out facial recognition finish timer");
                    AppCenterLogging.LogEvent($"FaceRecognitionViewModel -> StartTimer -> Start sign -in/out facial recognition finish timer");
                    _disposable = Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x => Device.BeginInvokeOnMainThread(PrepareSignInOut));
                }

                return;
            }

            var state = await _database.GetOnlineInductionState(_signInSignOutRepository.UserID, AppSettingsService.LocationDetails.location_id);

            if (state.HasValue && state.Equals((int)OnlineInductionState.Pending) && !AppSettingsService.IsAllowPendingOliUser)
            {
                await ShowMessageAndReturnToHomepage("Online induction pending for this project. Please contact your site administrator.");

                return;
            }
            else if (state.HasValue && state.Equals((int)OnlineInductionState.Rejected))
            {
                await ShowMessageAndReturnToHomepage("Online induction rejected for this project. Please contact your site administrator.");

                return;
            }
            
            if (!_isTimerStarted)
            {
                Logging.LogEvent("Timer Started");
                _isTimerStarted = true;
                LocalPropertiesStorage.WriteInLocalLog("Start sign-in/out facial recognition finish timer");
                AppCenterLogging.LogEvent($"FaceRecognitionViewModel -> StartTimer -> Start sign -in/out facial recognition finish timer");
                _disposable = Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x => Device.BeginInvokeOnMainThread(PrepareSignInOut));
            }
        }

        /// <summary>
        /// Dispose cancels a timer that has not fired yet. The flag check means Dispose only runs
        /// when a timer was actually started, so _disposable is not touched before StartTimer has
        /// set it.
        /// </summary>
        private void StopTimerIfStarted()
        {
            if (_isTimerStarted)
            {
                _isTimerStarted = false;
                LocalPropertiesStorage.WriteInLocalLog("Stop sign-in/out facial recognition finish timer");
                AppCenterLogging.LogEvent($"FaceRecognitionViewModel -> StopTimerIfStarted -> Stop Timer");
                _disposable.Dispose();
            }
        }

        /// <summary>
        /// A location without GPS settings counts as outside, and a perimeter of 0 counts as no
        /// limit. Otherwise the stored coordinates, held scaled by 1,000,000, are converted to
        /// degrees and the distance from the device is compared with the perimeter in metres.
        /// </summary>
        private async Task<bool> IsInsidePerimeter()
        {
            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> IsInsidePerimeter() -> Checking whether device is inside perimeter");
            AppCenterLogging.LogEvent($"FaceRecognitionViewModel -> IsInsidePerimeter() -> Checking whether device is inside perimeter");

            var locationId = AppSettingsService.LocationDetails.location_id;
            var location = await _database.GetLocationGpsSettingsByLocationId(locationId);

            LocalPropertiesStorage.WriteInLocalLog($"FaceRec -> IsInsidePerimeter() -> Location details retrieved");
            AppCenterLogging.LogEvent($"FaceRecognitionViewModel -> IsInsidePerimeter() -> Location details retrieved");

            if (location == null)
            {
                return false;
            }

            if (location.gps_perimeter == 0)
            {
                return true;
            }

            // Example: a stored latitude of 51500000 gives 51.5 degrees. A distance of 0.25 km
            // becomes 250 m, which is inside a perimeter of 300 and outside one of 200.
            var distanceInKilometers = Xamarin.Essentials.Location.CalculateDistance(_geoLocationService.GetLatitude(),
                 _geoLocationService.GetLongitude(),
                (double) location.gps_latitude / 1000000,
                (double) location.gps_longitude / 1000000,
                Xamarin.Essentials.DistanceUnits.Kilometers);

            var distanceInMeters = distanceInKilometers * 1000;
            return (double) location.gps_perimeter >= distanceInMeters;
        }

        /// <summary>
        /// With an icon the icon dialog is used, otherwise the plain display. Both get the display
        /// time, which is 5 by default, and the user is always sent back to the root page
        /// afterwards.
        /// </summary>
        private async Task ShowMessageAndReturnToHomepage(string message, int alertDisplayTime = 5, string alertTitle = "Alert", IconType? alertIcon = null)
        {
            if (alertIcon != null)
            {
                await _dynamicAlert.ShowIconDialog(alertTitle, message, (IconType)alertIcon, true, alertDisplayTime);
            }
            else 
            {
                await _dynamicAlert.Display(alertTitle, message, alertDisplayTime);
            }

            await NavigateBackToRoot();
        }

        /// <summary>
        /// Copies the user into the shared failed repository. The photo is whatever login_image
        /// holds at the time, and the user is recorded as the one who logged the failure.
        /// </summary>
        private void SetOperativeToFailedRepository(OperativeDetailModel operativeDetailModel)
        {
            Logging.LogEvent("Face recognition failed reporting failed sign in/out");
            _failedSignInOutRepository.SetData(operativeDetailModel);
            _failedSignInOutRepository.CapturePhoto = operativeDetailModel.login_image;
            _failedSignInOutRepository.LoggedByUserId = operativeDetailModel.user_id;
        }

        /// <summary>
        /// Runs two qualification queries, with the last argument false and then true. The first
        /// sets the expired flag when it returns rows and either the including-archived setting is
        /// on with a non-zero non-archived setting, or at least one row is not archived. If the
        /// second query returns rows or the flag is set, the popup is shown for 5 seconds. The
        /// returned flag decides in CompleteSignInOut whether PIN mode applies.
        /// </summary>
        public async Task<bool> CheckQualificationsForExpiry()
        {
            _isCertificateExpired = false;

           List<UserQualificationsModel> qualificationsList = await _database.GetUserQualifications(_signInSignOutRepository.UserID, AppSettingsService.CheckQualificationsNonArchived, AppSettingsService.CheckQualificationsIncludingArchived, false);

            if (qualificationsList != null && qualificationsList.Any())
            {
                if (AppSettingsService.CheckQualificationsIncludingArchived && AppSettingsService.CheckQualificationsNonArchived != 0)
                {
                    _isCertificateExpired = true;
                }
                else if (qualificationsList.Any(x => x.is_archived == false))
                {
                    _isCertificateExpired = true;
                }
            }

            qualificationsList = await _database.GetUserQualifications(_signInSignOutRepository.UserID, AppSettingsService.CheckQualificationsNonArchived, AppSettingsService.CheckQualificationsIncludingArchived, true);

            if ((qualificationsList?.Count > 0) || _isCertificateExpired)
            {
                // The popup is one of the targets OnNavigatedFrom returns early for, so repository
                // state survives. NavigateBack closes the popup after the delay.
                await NavigateToPage("QualificationPopupView", null, true);
                await Task.Delay(5000);
                await NavigateBack();
            }

            return _isCertificateExpired;
        }
    }
}
