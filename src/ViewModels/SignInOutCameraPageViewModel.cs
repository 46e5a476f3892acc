/*
 * Drives the camera page used for sign-in, sign-out and failed reports. On arrival it reads the
 * "Page" navigation parameter and the app settings to choose labels, whether a photo is needed,
 * and whether face detection and an auto-finish timer apply. Photo results arrive as
 * "PhotoClicked" messages, which enable completion and may start a timer or the save step.
 * Completing checks that any required photo exists and that no background sync is running. It then
 * either navigates to the failed-report page or records the sign-in or sign-out time through
 * SignInOutUtil, whose outcome is handled by OnSuccess or OnFailure. IsFinish is the shared gate:
 * it enables the complete command and is cleared while a save or sync wait runs.
 */
using Syrovex.Core;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Reactive.Linq;
using System.Text;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Implements ISignInOutCallback so the SignInOutUtil built with this instance can report back
    /// through OnSuccess and OnFailure.
    /// </summary>
    public class SignInOutCameraPageViewModel : CommonViewModel, ISignInOutCallback
    {
        /// <summary>
        /// Verb phrase used in log lines and in the sync-complete alert; PageTypeSetUp sets it for
        /// each page type.
        /// </summary>
        private string inOutText = "Sign in";

        /// <summary>
        /// Set by PageTypeSetUp. It decides which repository supplies user details and the photo,
        /// and what SaveAndNext does.
        /// </summary>
        private PageType _pageType;

        /// <summary>
        /// True while the timer subscription in _disposable is pending. StartTimer refuses to start
        /// a second timer, and StopTimerIfStarted resets the flag.
        /// </summary>
        private bool _isTimerStarted = false;
        private bool _isFinish = false;

        /// <summary>
        /// Subscription to the one-shot Rx timer; disposing it cancels the pending auto-complete.
        /// </summary>
        private IDisposable _disposable;
        /// <summary>
        /// Set when the user was shown the sync-in-progress dialog, so the next finished-sync
        /// message also shows a "continue" alert.
        /// </summary>
        private bool _isShowSyncStatus;

        private IGeoLocationService _geoLocationService;

        /// <summary>
        /// True when face detection decides when the photo is taken. It changes what the capture
        /// button does, and SetUpPageWithSettings forces it on for failed reports.
        /// </summary>
        private bool _isFaceDetection;
        private SignInOutUtil _signInOutUtil;

        private bool _isCaptureButtonEnable = false;

        /// <summary>
        /// Also acts as state: RetakePhotoClicked compares it with "Retake Photo" to choose between
        /// retaking and capturing.
        /// </summary>
        private string _cameraButtonName = "Capture Photo";

        /// <summary>
        /// Injected repository holding the signing person's details and photo for sign-in and
        /// sign-out. Failed reports use the ReportFailedSignInOutRepository singleton instead.
        /// </summary>
        private SignInSignOutRepository SignInSignOutRepository;

        public string TimeType
        {
            get => _timeType;
            set
            {
                SetProperty(ref _timeType, value);
            }
        }

        public string CameraTitle
        {
            get => _cameraTitle;
            set
            {
                SetProperty(ref _cameraTitle, value);
            }
        }

        public string CameraInfo
        {
            get => _cameraInfo;
            set
            {
                SetProperty(ref _cameraInfo, value);
            }
        }

        public string PhotoHeaderText
        {
            get => _photoHeaderText;
            set
            {
                SetProperty(ref _photoHeaderText, value);
            }
        }

        public string CompleteButtonName
        {
            get => _completeButtonName;
            set
            {
                SetProperty(ref _completeButtonName, value);
            }
        }

        public string SignInOutTime
        {
            get => _signInOutTime;
            set
            {
                SetProperty(ref _signInOutTime, value);
            }
        }

        /// <summary>
        /// Gates CompleteCommand and is checked again inside CompleteSignInOutClicked. It is
        /// cleared while a save or sync wait runs. A verified photo, the timer tick, a finished
        /// sync or a failure sets it again.
        /// </summary>
        public bool IsFinish
        {
            get => _isFinish;
            set
            {
                SetProperty(ref _isFinish, value);
            }
        }

        public bool IsCaptureButtonEnable
        {
            get => _isCaptureButtonEnable;
            set
            {
                SetProperty(ref _isCaptureButtonEnable, value);
            }
        }

        public string CameraButtonName
        {
            get => _cameraButtonName;
            set
            {
                SetProperty(ref _cameraButtonName, value);
            }
        }

        private string _timeType;
        private string _cameraTitle;
        private string _cameraInfo;
        private string _photoHeaderText;
        private string _completeButtonName;
        private string _signInOutTime;

        /// <summary>
        /// Whether the capture/retake button is offered. SetUpPageWithSettings uses its negation as
        /// the first IsFinish value, so a page without a photo step can be completed at once.
        /// </summary>
        public bool IsCaptureButton
        {
            get => _isCaptureButton;
            set
            {
                SetProperty(ref _isCaptureButton, value);
            }
        }

        /// <summary>
        /// Made true only for sign-out, the only page type that computes TotalSignInTime.
        /// </summary>
        public bool IsTotalTimeVisible
        {
            get => _isTotalTimeVisible;
            set
            {
                SetProperty(ref _isTotalTimeVisible, value);
            }
        }

        public string TotalSignInTime
        {
            get => _totalSignInTime;
            set
            {
                SetProperty(ref _totalSignInTime, value);
            }
        }

        private bool _isCaptureButton;
        private bool _isTotalTimeVisible;
        private string _totalSignInTime;

        public DelegateCommand CompleteCommand { get; set; }

        public DelegateCommand CapturePhotoCommand { get; set; }

        public SignInOutCameraPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            ICustomCamera customCamera,
            IGeoLocationService geoLocationService,
            IDynamicAlertService dynamicAlert,
            SignInSignOutRepository signInSignOutRepository)
        {
            Initialize(navigationService, pageDialogService);
            _geoLocationService = geoLocationService;
            _customCamera = customCamera;
            // Passes this view model as the callback, so the outcome of the util's time updates is
            // handled by OnSuccess or OnFailure.
            _signInOutUtil =
                      new SignInOutUtil(this, _database, _geoLocationService, signInSignOutRepository);
            _dynamicAlert = dynamicAlert;

            SignInSignOutRepository = signInSignOutRepository;

            // ObservesProperty re-evaluates the can-execute predicate whenever IsFinish raises a
            // change, so the complete button enables and disables with it.
            CompleteCommand = new DelegateCommand(
                () => CompleteSignInOutClicked(), () => IsFinish).ObservesProperty(() => IsFinish);

            CapturePhotoCommand = new DelegateCommand(
                () => RetakePhotoClicked());
        }

        /// <summary>
        /// Stops the auto-complete timer and discards any photo taken on this page before leaving,
        /// so the next visit starts without a photo.
        /// </summary>
        public override void BackClicked()
        {
            AppCenterLogging.LogEvent("SignInOutCameraPage -> BackClicked");
            StopTimerIfStarted();
            ResetTakenPhoto();
            base.BackClicked();
        }

        /// <summary>
        /// Stops the timer before the base cancel so a pending tick cannot complete the sign-in or
        /// sign-out afterwards.
        /// </summary>
        public override void CancelYesClicked()
        {
            StopTimerIfStarted();
            base.CancelYesClicked();
        }

        /// <summary>
        /// Clears the photo from whichever repository this page type writes to.
        /// </summary>
        private void ResetTakenPhoto()
        {
            AppCenterLogging.LogEvent("SignInOutCameraPage -> ResetTakenPhoto");
            if (_pageType == PageType.FailedReport)
            {
                ReportFailedSignInOutRepository.GetInstance.CapturePhoto = null;
            }
            else
            {
                SignInSignOutRepository.SignInOutPhoto = null;
            }
        }

        /// <summary>
        /// Always stops the timer first. With face detection the button only acts while it reads
        /// "Retake Photo": it retakes, disables itself, blocks completion and restarts the
        /// countdown. Without face detection, "Retake Photo" clears the stored photo and turns the
        /// button back into "Capture Photo". Pressing "Capture Photo" starts the countdown for a
        /// manual shot.
        /// </summary>
        private void RetakePhotoClicked()
        {
            AppCenterLogging.LogEvent("SignInOutCameraPage -> RetakePhotoClicked");
            StopTimerIfStarted();

            if (_isFaceDetection)
            {
                if ("Retake Photo".Equals(CameraButtonName))
                {
                    _customCamera.RetakePhoto();
                    IsCaptureButtonEnable = false;
                    IsFinish = false;
                    CameraInfo = "Please place face in the highlighted camera area";
                    ShowCountdownTimer(_isFaceDetection);
                }
            }
            else
            {
                if ("Retake Photo".Equals(CameraButtonName))
                {
                    SignInSignOutRepository.SignInOutPhoto = null;
                    _customCamera.RetakePhoto();
                    IsFinish = false;
                    CameraInfo = "Please place face in the highlighted camera area and press the ‘Capture Photo’ button";
                    CameraButtonName = "Capture Photo";
                }
                else
                {
                    ShowCountdownTimer(_isFaceDetection);
                }
            }
        }

        /// <summary>
        /// Runs from the complete command and from the timer tick, and does nothing unless IsFinish
        /// is true. Failed reports go straight to SaveAndNext. With photo capture on, a missing
        /// photo leads to a capture or an alert, and the method returns without saving. Otherwise
        /// it either waits for a running sync or saves.
        /// </summary>
        private async void CompleteSignInOutClicked()
        {
            AppCenterLogging.LogEvent("SignInOutCameraPage -> CompleteSignInOutClicked");
            StopTimerIfStarted();

            if (IsFinish)
            {
                if (_pageType == PageType.FailedReport)
                {
                    SaveAndNext();
                    return;
                }
                if (AppSettingsRepository.GetInstance().PhotoCapture == 1)
                {
                    //Take photo if photo capture on and it is not a anti-spoofing mode
                    switch (AppSettingsRepository.GetInstance().Preview)
                    {
                        case (int)PreviewSetting.PreviewWithFaceDetection:
                        case (int)PreviewSetting.PreviewWithoutFaceDetection:
                            // In these two modes a missing photo is captured now. Once a verified
                            // photo is stored, the PhotoClicked handler starts a 15-second timer
                            // whose tick calls this method again with the photo present.
                            if (SignInSignOutRepository.SignInOutPhoto == null)
                            {
                                LocalPropertiesStorage.WriteInLocalLog("SignInOutCameraPageViewModel -> CompleteSignInOutClicked");
                                await _customCamera.CapturePhoto();
                                return;
                            }
                            break;

                        case (int)PreviewSetting.PreviewWithMandatoryFaceDetection:
                            if (SignInSignOutRepository.SignInOutPhoto == null)
                            {
                                //Ask the user to take photo
                                if (AppSettingsRepository.GetInstance().NumberOfFaceDetection > 0)
                                    await _pageDialogService.DisplayAlertAsync(
                           "Alert",
                           "Please place your face in front of camera.",
                           "Ok");
                                else
                                    await _pageDialogService.DisplayAlertAsync(
                           "Alert",
                           "Please capture your photo",
                           "Ok");
                                return;
                            }
                            break;
                    }
                }

                // Saving during a sync is refused. IsFinish is cleared, which disables the button
                // until the BackgroundSync subscription sees a status other than InProcess and
                // sets it back.
                if (LocalPropertiesStorage.GetIsSyncRunning())
                {
                    _isShowSyncStatus = true;
                    //Ask the user to wait for sync completion
                    IsFinish = false;
                    var result = await _dynamicAlert.ShowIconDialog("Sync In Progress", "Data sync in progress... please wait or cancel sync.", IconType.OrangeExclamation, false, 5, "Wait", "Cancel Sync");

                    // When the dialog returns false, cancelling the sync is attempted. If
                    // AttemptSyncCancel reports that it cannot cancel, a second dialog says so and
                    // the page keeps waiting.
                    if(!result)
                    {
                        var isCanceling = DatabaseSyncHelper.AttemptSyncCancel();
                        if(!isCanceling)
                        {
                            await _dynamicAlert.ShowIconDialog("Sync In Progress", "Sorry, but sync is at critical stage and can't be cancelled.", IconType.OrangeExclamation, false, 5, "OK", "");
                        }
                    }
                }
                else
                {
                    _isShowSyncStatus = false;
                    // IsFinish is cleared before saving so that another press or a timer tick
                    // cannot start a second save; OnFailure sets it again.
                    IsFinish = false;
                    // With preview off there is no photo yet, so it is taken now. The PhotoClicked
                    // handler calls SaveAndNext once the photo is stored, preview is off and face
                    // detection is off.
                    if (AppSettingsRepository.GetInstance().PhotoCapture == 1 &&
                        AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewOff &&
                        !_isFaceDetection)
                    {
                        _customCamera.TakePhoto(_isFaceDetection);
                    }
                    else
                    {
                        SaveAndNext();
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Failed reports move on to the report
        /// page. Sign-in and sign-out record the time through SignInOutUtil, whose callback is this
        /// view model, and then trigger a mobile sync.
        /// </summary>
        private async void SaveAndNext()
        {
            AppCenterLogging.LogEvent("SignInOutCameraPage -> SaveAndNext");
            switch (_pageType)
            {
                case PageType.FailedReport:
                    await _navigationService.NavigateAsync("ReportFailedSignInOutPage");
                    break;

                case PageType.SignIn:
                    await _signInOutUtil.UpdateOnSignInTime();
                    await SyncDataForMobile();
                    break;

                case PageType.SignOut:
                    await _signInOutUtil.UpdateOnSignOutTime();
                    await SyncDataForMobile();
                    break;
            }
        }

        /// <summary>
        /// Copies name, ID, company and profile photo from the repository that matches the page
        /// type; the name is first and second name joined by one space.
        /// </summary>
        private void SetPropertiesValue()
        {
            if (_pageType == PageType.FailedReport)
            {
                UserName = ReportFailedSignInOutRepository.GetInstance.FirstName + " " + ReportFailedSignInOutRepository.GetInstance.SecondName;
                UserId = ReportFailedSignInOutRepository.GetInstance.UserID;
                CompanyName = ReportFailedSignInOutRepository.GetInstance.CompanyName;
                CaptureImage = ReportFailedSignInOutRepository.GetInstance.ProfilePhoto;
            }
            else
            {
                UserName = SignInSignOutRepository.FirstName + " "
                          + SignInSignOutRepository.SecondName;
                UserId = SignInSignOutRepository.UserID;
                CompanyName = SignInSignOutRepository.CompanyName;
                CaptureImage = SignInSignOutRepository.ProfilePhoto;
            }
        }

        /// <summary>
        /// Must run after PageTypeSetUp, because it branches on _pageType. It decides whether a
        /// photo step exists, whether face detection drives it, the starting IsFinish value, the
        /// location label and the first button state.
        /// </summary>
        private void SetUpPageWithSettings()
        {
            if (_pageType == PageType.FailedReport)
            {
                IsCaptureButton = true;
                _isFaceDetection = true;
            }
            else
            {
                // Example: Preview = PreviewWithoutFaceDetection with PhotoCapture = 1 gives
                // IsCaptureButton true and _isFaceDetection false. IsFinish therefore starts
                // false, the button reads "Capture Photo" and is enabled, and no timer is started.
                IsCaptureButton =
                    (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection ||
                     AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithoutFaceDetection ||
                     AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection)
                    && AppSettingsRepository.GetInstance().PhotoCapture == 1;
                // Face detection also needs NumberOfFaceDetection above zero. With zero in
                // mandatory mode, the user captures the photo by hand.
                _isFaceDetection =
                    (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection ||
                     AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection)
                    && AppSettingsRepository.GetInstance().NumberOfFaceDetection>0;
                // The 30-second default timer starts for these two modes whatever PhotoCapture
                // says. At the tick, only PreviewWithFaceDetection forces IsFinish on before
                // completing.
                if (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection ||
                    AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection)
                {
                    StartTimer();
                }
            }

            // Without a capture button there is no photo to wait for, so completion is allowed
            // immediately.
            IsFinish = !IsCaptureButton;

            SetPropertiesValue();

            // The location shows as "location - zone" when a zone name exists, and as the location
            // alone otherwise.
            if (string.IsNullOrEmpty(AppSettingsRepository.GetInstance().LocationDetails.zone_name))
            {
                LocationName = AppSettingsRepository
                           .GetInstance().LocationDetails.location_name;
            }
            else
            {
                LocationName = AppSettingsRepository
                           .GetInstance().LocationDetails.location_name + " - " +
                           AppSettingsRepository.GetInstance().LocationDetails.zone_name;
            }

            // With face detection the photo is taken automatically, so the button starts as a
            // disabled "Retake Photo" until a verified photo enables it.
            if (_isFaceDetection)
            {
                CameraInfo = "Please place face in the highlighted camera area";
                CameraButtonName = "Retake Photo";
                IsCaptureButtonEnable = false;
            }
            else
            {
                CameraInfo = "Please place face in the highlighted camera area and press the ‘Capture Photo’ button";
                CameraButtonName = "Capture Photo";
                IsCaptureButtonEnable = true;
            }
        }

        /// <summary>
        /// Undoes OnNavigatedTo. It restores rotation on auto-orientation tablets, drops both
        /// message subscriptions, closes and resets the camera, and cancels the timer, so neither
        /// the timer nor the messages drive this view model after it has left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(true);
            }
            MessagingCenter.Unsubscribe<CameraCaptureMessage>(this, "PhotoClicked");
            _customCamera.CloseCamera();
            _customCamera.ResetCamera();
            StopTimerIfStarted();
            MessagingCenter.Unsubscribe<SyncStatusMessage>(this, "BackgroundSync");
        }

        /// <summary>
        /// PageTypeSetUp must run before SetUpPageWithSettings, which reads _pageType. The sync
        /// subscription is only registered for sign-in and sign-out.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Rotation is locked while the camera is shown on tablets set to automatic
            // orientation.
            if (IsTablet && AppSettingsRepository.GetInstance().Orientation == Orientation.Automatic)
            {
                DeviceInfoHelper.GetInstance.AllowRotation(false);
            }
            // Same rule as in SetUpPageWithSettings, computed here first so the countdown below
            // gets the right mode.
            _isFaceDetection =
                (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection ||
                 AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection)
                && AppSettingsRepository.GetInstance().NumberOfFaceDetection>0;
            if (AppSettingsRepository.GetInstance().PhotoCapture == 1 &&
                (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection ||
                 AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithMandatoryFaceDetection))
            {
                ShowCountdownTimer(_isFaceDetection);
            }
            MessagingCenter.Send(new CameraCaptureInitMessage(), "InitCamera");
            PageTypeSetUp(parameters);
            SetUpPageWithSettings();
            // Photo results arrive as messages. Only VerifyingImage is handled, and the work runs
            // on the main thread because it sets bound properties.
            MessagingCenter.Subscribe<CameraCaptureMessage>(this, "PhotoClicked", (message) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (message.CameraMessageStatus)
                    {
                        case CameraStatus.VerifyingImage:

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                CameraInfo = "Photo has been successfully taken";
                                IsCaptureButtonEnable = true;
                                CameraButtonName = "Retake Photo";
                                IsFinish = true;
                                _faceDetected = true;
                                // The automatic save rules apply only to sign-in and sign-out;
                                // failed reports wait for the Next button.
                                if (_pageType != PageType.FailedReport)
                                {
                                    // After a stored photo in either non-mandatory preview mode, a
                                    // 15-second timer completes the page automatically. StartTimer
                                    // ignores this call if a timer is already running.
                                    if (AppSettingsRepository
                                            .GetInstance().PhotoCapture == 1
                                        && SignInSignOutRepository.SignInOutPhoto != null
                                        && (AppSettingsRepository
                                                .GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection
                                            || AppSettingsRepository
                                                .GetInstance().Preview == (int)PreviewSetting.PreviewWithoutFaceDetection))
                                    {
                                        StartTimer(15);
                                    }

                                    if (AppSettingsRepository
                                            .GetInstance().PhotoCapture == 1
                                        && SignInSignOutRepository.SignInOutPhoto
                                        != null)
                                    {
                                        // With preview off, CompleteSignInOutClicked requested
                                        // this photo, so saving continues here.
                                        if (AppSettingsRepository
                                                .GetInstance().Preview == (int)PreviewSetting.PreviewOff
                                            && !_isFaceDetection)
                                        {
                                            SaveAndNext();
                                        }

                                        if (AppSettingsRepository
                                                .GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection
                                            && !_isTimerStarted)
                                        {
                                            SaveAndNext();
                                        }
                                    }
                                }
                            });

                            break;
                    }
                });
            });
            StartLoading();
            if (_pageType != PageType.FailedReport)
            {
                RegisterMessagingCenterForSync();
            }
        }

        /// <summary>
        /// Maps the "Page" parameter ("Sign in", "Sign out" or "FailedReport") to _pageType and the
        /// page texts. A null value or any other string leaves every field as it was. Exceptions
        /// are logged and swallowed, so navigation continues.
        /// </summary>
        private void PageTypeSetUp(INavigationParameters parameters)
        {
            try
            {
                var isPhotoCapture = AppSettingsRepository.GetInstance().PhotoCapture == 1;
                // ?.ToString() turns a null entry into null, which the type pattern rejects, so
                // the switch is skipped.
                if (parameters["Page"]?.ToString() is string str)
                    switch (str)
                    {
                        case "Sign in":
                            _pageType = PageType.SignIn;
                            inOutText = "Sign in";
                            TimeType = "Sign-in";
                            SignInOutTime = "Signing in on " + AppDateTime.GetCurrentDateTimeString("dd/MM/yyyy @ HH:mm") + " to access:";
                            CompleteButtonName = "Sign In";
                            PhotoHeaderText = "Sign-in validation photo:";
                            HeaderText = !isPhotoCapture ? "Sign-in validation" : "Take sign-in validation photo";
                            SubTitle = isPhotoCapture ? "Sign In - Summary and Photo" : "Sign In - Summary";
                            CameraTitle = "Sign-in validation photo";
                            IsTotalTimeVisible = false;
                            break;

                        case "Sign out":
                            _pageType = PageType.SignOut;
                            inOutText = "Sign out";
                            TimeType = "Sign-out";
                            SignInOutTime = "Signing out on " + AppDateTime.GetCurrentDateTimeString("dd/MM/yyyy @ HH:mm") + " from:";
                            CompleteButtonName = "Sign Out";
                            PhotoHeaderText = "Sign-out validation photo:";
                            HeaderText = isPhotoCapture ? "Take sign-out validation photo" : "Sign-out validation";
                            SubTitle = isPhotoCapture ? "Sign Out - Summary and Photo" : "Sign Out - Summary";
                            CameraTitle = "Sign-out validation photo";
                            IsTotalTimeVisible = true;
                            TotalSignInTime = CalculateTotalSignInTime();
                            break;

                        // Failed reports leave TimeType, IsTotalTimeVisible and TotalSignInTime
                        // unchanged.
                        case "FailedReport":
                            _pageType = PageType.FailedReport;
                            inOutText = "Failed Report";
                            SignInOutTime = "";
                            CompleteButtonName = "Next";
                            PhotoHeaderText = "validation photo:";
                            HeaderText = "Take validation photo";
                            SubTitle = "Report a Problem - Identification";
                            CameraTitle = "Validation photo";
                            break;
                    }
            }
            catch (NullReferenceException e)
            {
                AppCenterLogging.LogCrash(e);
            }
            catch (Exception ex)
            {
                AppCenterLogging.LogCrash(ex);
            }
        }

        private string CalculateTotalSignInTime()
        {
            // LoginDate is reformatted to "dd/MM/yy @ HH:mm:ss" before the difference to the
            // current time, in minutes, is taken.
            var mins = AppDateTime
              .GetDateTimeMinutesDifferenceFromCurrent(AppDateTime
                 .GetFormatedDateTimeString(SignInSignOutRepository.LoginDate, "dd/MM/yy @ HH:mm:ss"));

            TimeSpan time = TimeSpan.FromMinutes(mins);

            // Example: 135 minutes gives TotalHours 2.25, cast to 2, and Minutes 15, so the result
            // is "02:15". 1530 minutes gives "25:30", because TotalHours, not Hours, keeps whole
            // days.
            string str = string.Format("{0:00}:{1:00}", (int)time.TotalHours, time.Minutes);
            return str;
        }

        /// <summary>
        /// Success callback. It logs the completed action with user, supplier, location, zone, WBS,
        /// token and fingerprint score, marks the database as changed and returns to the root page.
        /// </summary>
        public async void OnSuccess()
        {
            // LocationOverride, when set, is logged instead of the configured location.
            var locationId = SignInSignOutRepository.LocationOverride ?? AppSettingsRepository.GetInstance().LocationDetails.location_id;
            LocalPropertiesStorage.WriteInLocalLog(NavTitle + " " + inOutText +
                " completed for UserGuid:" + CommonUtil.GetHyphenSeparatedHexGuid(SignInSignOutRepository.UserGuidHex) +
                ", Name:" + SignInSignOutRepository.FirstName + " " + SignInSignOutRepository.SecondName +
                ", SupplierId:" + SignInSignOutRepository.SupplierID +
            ", SupplierName:" + SignInSignOutRepository.SupplierName +
            ", LocationId:" + locationId +
            ", ZoneId:" + AppSettingsRepository.GetInstance().LocationDetails.zone_id +
            ", WbsTypeId:" + SignInSignOutRepository.WBSId +
            ", TokenTypeId:" + SignInSignOutRepository.TokenTypeId +
            ", FPMatchScore:" + SignInSignOutRepository.FPMatchQuality);
            LocalPropertiesStorage.SaveIsDBHasChanges(true);
            await _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Logs the failure and re-enables completion. NOT_FOUND and any unlisted error show the
        /// message and then run CancelYesClicked to leave the page. FAIL_TO_ADD keeps the user on
        /// the page with the complete button enabled.
        /// </summary>
        public async void OnFailure(SignInOutErrorEnum errorEnum, string message)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(NavTitle + " " + inOutText + " failed for User : " +
                                 SignInSignOutRepository.FirstName + " " +
                                 SignInSignOutRepository.SecondName);

            LocalPropertiesStorage.WriteInLocalLog(stringBuilder.ToString());
            IsFinish = true;

            switch (errorEnum)
            {
                case SignInOutErrorEnum.NOT_FOUND:
                    await _dynamicAlert.ShowIconDialog("Alert", message, IconType.RedCross, false, 5, "OK", "");
                    CancelYesClicked();
                    break;

                case SignInOutErrorEnum.FAIL_TO_ADD:
                    break;

                default:
                    await _dynamicAlert.ShowIconDialog("Alert", message, IconType.RedCross, false, 5, "OK", "");
                    CancelYesClicked();
                    break;
            }
        }

        /// <summary>
        /// Listens for background sync status. InProcess is ignored. Any other status re-enables
        /// completion and, if the user had been told to wait, tells them the sync has finished.
        /// </summary>
        private void RegisterMessagingCenterForSync()
        {
            MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", (payload) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (payload.syncStatus)
                    {
                        case SyncResultStatus.InProcess:

                            break;

                        default:
                            if (_isShowSyncStatus)
                            {
                                await _pageDialogService.DisplayAlertAsync(
                                      "Sync Alert",
                                      "Sync process has completed. You can continue " + inOutText,
                                      "Ok");
                            }

                            IsFinish = true;
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// One-shot Rx timer, 30 seconds by default; Observable.Timer may fire off the UI thread,
        /// so the tick is marshalled to the main thread. The tick forces IsFinish on only in the
        /// two non-mandatory preview modes, then calls CompleteSignInOutClicked, which stops the
        /// timer and so resets _isTimerStarted. In mandatory mode the tick completes only if a
        /// photo has already set IsFinish.
        /// </summary>
        private void StartTimer(int seconds = 30)
        {
            if (_isTimerStarted == false)
            {
                _isTimerStarted = true;
                LocalPropertiesStorage.WriteInLocalLog("Start sign-in/out finish timer");
                _disposable = Observable.Timer(TimeSpan.FromSeconds(seconds)).Subscribe(x =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithFaceDetection || AppSettingsRepository.GetInstance().Preview == (int)PreviewSetting.PreviewWithoutFaceDetection)
                        {
                            IsFinish = true;
                        }
                        CompleteSignInOutClicked();
                    });
                });
            }
        }

        /// <summary>
        /// Disposing the subscription cancels a tick that has not fired yet; the flag makes
        /// repeated calls harmless.
        /// </summary>
        private void StopTimerIfStarted()
        {
            if (_isTimerStarted == true)
            {
                _isTimerStarted = false;
                LocalPropertiesStorage.WriteInLocalLog("Stop sign-in/out finish timer");
                _disposable.Dispose();
            }
        }
    }
}
