/*
 * Base view model for camera pages, adding to the sync behaviour it inherits a countdown before
 * capture, a face-recognition timeout and a set of loading and error display flags.
 * ShowCountdownTimer is the entry point: it either counts down and then takes a photo or starts
 * the timeout timer, or, with the countdown disabled, does either at once. The timeout timer takes
 * a photo when no face is detected in time and pauses while a countdown is running or the page has
 * been left. Timers share state through _faceDetected, _isManualPhotoCapture, the static
 * generation counter and the app-wide CountDownInProgress setting. The loading helpers set
 * IsDataReady, IsDataNotReady and IsLoading together in fixed combinations.
 */
using Syrovex.Database;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class CommonViewModel : CommonSyncViewModel
    {
        /// <summary>
        /// Not assigned in this class; the countdown, the timeout timer and ManuallyCapturePhoto
        /// all call through it.
        /// </summary>
        protected ICustomCamera _customCamera;

        protected bool _isSigninPage;

        private string _loadingMessage = "Loading...";
        public string Title
        {
            get { return _title; }
            set => SetProperty(ref _title, value);
        }
        private string _title;
        public string LoadingMessage
        {
            get { return _loadingMessage; }
            set => SetProperty(ref _loadingMessage, value);
        }
        public int UserId
        {
            get { return _userId; }
            set => SetProperty(ref _userId, value);
        }
        private int _userId;

        /// <summary>
        /// IsDataReady and IsDataNotReady are separate fields, not a computed pair;
        /// SearchErrorMessage sets both to true and StartLoading(true) leaves IsDataReady
        /// unchanged.
        /// </summary>
        private bool _isDataReady = false;
        public bool IsDataReady
        {
            get
            {
                return _isDataReady;
            }
            set
            {
                SetProperty(ref _isDataReady, value);
            }
        }

        private bool _isDataNotReady = true;
        public bool IsDataNotReady
        {
            get
            {
                return _isDataNotReady;
            }
            set
            {
                SetProperty(ref _isDataNotReady, value);
            }
        }

        private bool _isLoading = true;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }
        public string HeaderText
        {
            get { return _headerText; }
            set => SetProperty(ref _headerText, value);
        }
        public string UserName
        {
            get { return _userName; }
            set => SetProperty(ref _userName, value);
        }
        public string CompanyName
        {
            get { return _companyName; }
            set => SetProperty(ref _companyName, value);
        }
        public string LocationName
        {
            get { return _locationName; }
            set => SetProperty(ref _locationName, value);
        }
        public byte[] CaptureImage { get => _captureImage; set => SetProperty(ref _captureImage, value); }

        private string _headerText;
        private string _userName;
        private string _companyName;
        private string _locationName;
        private byte[] _captureImage;

        private bool _countdownVisible;
        public bool CountdownVisible { get => _countdownVisible; set => SetProperty(ref _countdownVisible, value); }

        private int _countdownNumber;
        public int CountdownNumber { get => _countdownNumber; set => SetProperty(ref _countdownNumber, value); }

        private bool _cameraIsEnabled;
        public bool CameraIsEnabled { get => _cameraIsEnabled; set => SetProperty(ref _cameraIsEnabled, value); }

        /// <summary>
        /// Bound as a string: "0.25" dims the camera during the countdown and "1" restores it.
        /// </summary>
        private string _cameraOpacity;
        public string CameraOpacity { get => _cameraOpacity; set => SetProperty(ref _cameraOpacity, value); }
        /// <summary>
        /// Cleared when a countdown starts; the timeout timer stops without taking a photo once it
        /// reads true.
        /// </summary>
        protected bool _faceDetected = false;
        /// <summary>
        /// Set to true just before each timed photo (countdown end or face-recognition timeout).
        /// </summary>
        protected bool _isManualPhotoCapture = false;
        /// <summary>
        /// Static, so it is shared by all instances: each StartFaceRecTimoutTimer call increments
        /// it, and any older timer sees a mismatch on its next tick and stops, e.g. the first start
        /// holds 1, a second start makes it 2 and the first timer quits.
        /// </summary>
        private static int _faceRecTimerGeneration;
        /// <summary>
        /// While true, the timeout timer keeps ticking without counting toward the timeout.
        /// </summary>
        public bool LeftPage { get; set; }

        /// <summary>
        /// Counts only the seconds not paused by a running countdown or LeftPage, since the pause
        /// check comes before the increment. With FaceRecognitionDelay 5, the photo is taken, with
        /// face detection off, on the fifth unpaused tick unless a face is detected first; a delay
        /// of 0 or less is never reached, so only a detected face or a newer timer stops it.
        /// </summary>
        private void StartFaceRecTimoutTimer()
        {
            Syrovex.Utils.AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer()");
            LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> StartTimer");
            int currentTime = 0;
            int delay = AppSettingsRepository.GetInstance().FaceRecognitionDelay;
            int generation = ++_faceRecTimerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (generation != _faceRecTimerGeneration)
                {
                    return false;//A newer timeout timer has replaced this one
                }
                if (AppSettingsRepository.GetInstance().CountDownInProgress || LeftPage)
                {
                    //Continue the timer in case the countdown is in progress
                    return true;
                }
                currentTime++;
                if (currentTime == delay)
                {
                    Syrovex.Utils.AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer() -> Face Recognition Timed out");
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Timer -> Face Recognition Timed out");
                    _isManualPhotoCapture = true;
                    _customCamera.TakePhoto(false);
                    return false;
                }
                else if (_faceDetected)
                {
                    Syrovex.Utils.AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer() -> Face Recognition Timer Stopped Face Detected");
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Timer -> Face Recognition Timer Stopped Face Detected");
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }
        /// <summary>
        /// Picks the countdown setting for enrolment or for sign in/out, then either runs the
        /// countdown or acts at once. The try only covers the synchronous setup; exceptions thrown
        /// later inside the timer callback are not caught here.
        /// </summary>
        protected void ShowCountdownTimer(bool _isFaceDetection, bool isEnrollment = false)
        {
            try
            {
                bool countDownEnabledForEnrolment = Syrovex.Utils.AppSettingsRepository.GetInstance().CountdownEnabledForEnrolment;
                bool countDownEnabledForAttendance = Syrovex.Utils.AppSettingsRepository.GetInstance().CountdownEnabledForSignInOut;
                bool CountdownEnabled = (isEnrollment && countDownEnabledForEnrolment) || (!isEnrollment && countDownEnabledForAttendance);
                LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer -> Enabled -> " + CountdownEnabled.ToString());
                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer -> Enabled -> " + CountdownEnabled.ToString());
                if (CountdownEnabled)
                {
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    // This app-wide flag also pauses any running face-recognition timeout timer
                    // until the countdown ends.
                    AppSettingsRepository.GetInstance().CountDownInProgress = true;
                    CountdownNumber = Constants.DeviceSettingDefaultValues.CAMERA_COUNTDOWN_TIMER;
                    CountdownVisible = true;
                    CameraOpacity = "0.25";
                    _faceDetected = false;
                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> StartTimer");
                    LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> StartTimer");
                    // Counts down once per second from CAMERA_COUNTDOWN_TIMER, e.g. from 3 it
                    // shows 2 and then 1, and acts on the third tick when the number reaches 0.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        CountdownNumber--;
                        if (CountdownNumber <= 0)
                        {
                            CountdownVisible = false;
                            CameraOpacity = "1";
                            // With face detection the countdown only hands over to the timeout
                            // timer, and only for sign in/out, not for enrolment; without it the
                            // photo is taken directly.
                            if (_isFaceDetection)
                            {
                                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> Await FaceDetection");
                                Syrovex.Utils.AppSettingsRepository.GetInstance().CountDownInProgress = false;
                                if (!isEnrollment)
                                {
                                    StartFaceRecTimoutTimer();
                                }
                            }
                            else
                            {
                                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> TakePhoto");
                                Syrovex.Utils.AppSettingsRepository.GetInstance().CountDownInProgress = false;
                                _isManualPhotoCapture = true;
                                _customCamera.TakePhoto(_isFaceDetection);
                            }
                            AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> StopTimer");
                            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> EndTimer");
                            // Restored so the next countdown starts from the full value.
                            CountdownNumber = Constants.DeviceSettingDefaultValues.CAMERA_COUNTDOWN_TIMER;
                            return false;
                        }
                        return true;
                    });
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    // Without a countdown, face-detection mode only starts the timeout timer for
                    // sign in/out, and other modes capture straight away through CapturePhoto
                    // instead of TakePhoto.
                    if (_isFaceDetection)
                    {
                        if (!isEnrollment)
                        {
                            StartFaceRecTimoutTimer();
                        }
                    }
                    else
                    {
                        //we need this code to take pic if cap pic not working when camera ready has issue
                        ManuallyCapturePhoto();
                    }
                }
            }
            catch (Exception cde)
            {
                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> Exception -> " + cde.Message);
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> Exception -> " + cde.Message);
                AppCenterLogging.LogCrash(cde);
                return;
            }
        }

        /// <summary>
        /// Any exception from the camera is logged to both logs and then swallowed, so callers
        /// continue as if the capture was made.
        /// </summary>
        protected void ManuallyCapturePhoto()
        {
            //Issue fix: take photo when cap pic not working when countdown has issue
            LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Manually taking the photo");
            try
            {
                _customCamera.CapturePhoto();
            }
            catch (Exception ex)
            {
                LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Exception thrown when manually taking photo->" + ex.Message + ex.StackTrace);
                AppCenterLogging.LogEvent("CommonViewModel -> Exception thrown when manually taking photo->" + ex.Message + ex.StackTrace);
            }
        }

        //to increase the profile image size base on device
        public int ProfileImageSize
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return 85;
                    default:
                        return 100;
                }
            }
        }

        /// <summary>
        /// With true it sets loading but leaves IsDataReady as it was; with false, the default
        /// being true, it marks the data ready.
        /// </summary>
        protected void StartLoading(bool isStartLoading = true)
        {
            if (isStartLoading)
            {
                IsDataNotReady = true;
                IsLoading = true;
            }
            else
            {
                IsDataNotReady = false;
                IsLoading = false;
                IsDataReady = true;
            }
        }

        /// <summary>
        /// Like StartLoading, except that starting also clears IsDataReady.
        /// </summary>
        protected void StartLoadingPage(bool isStartLoading)
        {
            if (isStartLoading)
            {
                IsDataNotReady = true;
                IsLoading = true;
                IsDataReady = false;
            }
            else
            {
                IsDataNotReady = false;
                IsLoading = false;
                IsDataReady = true;
            }
        }

        /// <summary>
        /// Shows the message as an error: not loading and not ready.
        /// </summary>
        protected void ErrorMessage(string message)
        {
            IsDataReady = false;
            IsLoading = false;
            IsDataNotReady = true;
            LoadingMessage = message;
        }
        /// <summary>
        /// Differs from ErrorMessage only by leaving IsDataReady true alongside IsDataNotReady.
        /// </summary>
        protected void SearchErrorMessage(string message)
        {
            IsDataReady = true;
            IsLoading = false;
            IsDataNotReady = true;
            LoadingMessage = message;
        }

        /// <summary>
        /// Shows the message while loading, with the data marked not ready.
        /// </summary>
        protected void LoaderMessage(string message)
        {
            IsDataReady = false;
            IsLoading = true;
            IsDataNotReady = true;
            LoadingMessage = message;
        }

        /// <summary>
        /// Adds nothing; the sync command is wired by the CommonSyncViewModel constructor.
        /// </summary>
        public CommonViewModel() : base()
        {
        }
    }
}
