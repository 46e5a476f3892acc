/*
 * Shares camera-page state between derived view models: the pre-capture countdown, the
 * face-recognition timeout and the loading flags. ShowCountdownTimer picks the enrolment or the
 * sign-in/out countdown setting. When that setting is on, it dims the camera and counts
 * CountdownNumber down once a second, then either arms the timeout timer or asks _customCamera for
 * a photo; when it is off, it does either at once. The timeout timer reads the shared
 * CountDownInProgress flag, LeftPage and _faceDetected, which derived classes set, and forces a
 * photo when the configured delay runs out. _customCamera is dereferenced on both capture paths,
 * so a derived class must assign it before calling ShowCountdownTimer.
 */
using Syrovex.Database;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Forms;

namespace Syrovex.ViewModels.Base
{
    //Developed for Camera page and its child pages
    public abstract class BaseCameraViewModel : BaseSyncViewModel
    {
        //add fields that shouldnt be passed in child constructor 
        protected ICustomCamera _customCamera;
        protected bool _isSigninPage;
        /// <summary>
        /// Read by the timeout timer to stop early. It is reset to false when a countdown starts,
        /// so a derived class must set it to true when it detects a face after that point.
        /// </summary>
        protected bool _faceDetected;
        /// <summary>
        /// Set to true right before each TakePhoto call in this class, after a manual countdown or
        /// after a timeout, but not before CapturePhoto in ManuallyCapturePhoto.
        /// </summary>
        protected bool _isManualPhotoCapture;

        //fields
        private bool _isDataReady = false;
        private bool _isDataNotReady = true;
        private bool _isLoading = true;
        /// <summary>
        /// Static, so every camera view model instance shares it: starting a timeout timer from any
        /// page ends the timer started from any other page on its next tick.
        /// </summary>
        private static int _faceRecTimerGeneration;

        //properties
        private bool _countdownVisible;
        private int _countdownNumber;
        private bool _cameraIsEnabled;
        private string _cameraOpacity;

        public bool CountdownVisible
        {
            get => _countdownVisible;
            set => SetProperty(ref _countdownVisible, value);
        }
        public int CountdownNumber
        {
            get => _countdownNumber;
            set => SetProperty(ref _countdownNumber, value);
        }

        public bool CameraIsEnabled
        {
            get => _cameraIsEnabled;
            set => SetProperty(ref _cameraIsEnabled, value);
        }
        public string CameraOpacity
        {
            get => _cameraOpacity;
            set => SetProperty(ref _cameraOpacity, value);
        }

        /// <summary>
        /// While true, the timeout timer keeps ticking but stops counting; it ends only through the
        /// generation check or once counting resumes.
        /// </summary>
        public bool LeftPage { get; set; }

        public bool IsDataReady
        {
            get { return _isDataReady; }
            set { SetProperty(ref _isDataReady, value); }
        }

        public bool IsDataNotReady
        {
            get { return _isDataNotReady; }
            set { SetProperty(ref _isDataNotReady, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        //Constructor
        protected BaseCameraViewModel(INavigationService navigationService, DatabaseManager databaseManager, ILocalLogsService localLogsService = null, IPageDialogService pageDialogService = null, IDynamicAlertService dynamicAlert = null, IAppSettingsService appSettingsService = null, int keyboardHeightOffSet = 0) : base(navigationService, databaseManager, localLogsService, pageDialogService, dynamicAlert, appSettingsService, keyboardHeightOffSet)
        {
        }



        //Non Overridable Methods:
        protected void ShowCountdownTimer(bool _isFaceDetection, bool isEnrollment)
        {
            try
            {
                // Enrolment and sign-in/out have separate settings, and isEnrollment decides which
                // one applies, so at most one of these two flags can be true.
                bool countdownEnabledForEnrollment = isEnrollment && AppSettingsRepository.GetInstance().CountdownEnabledForEnrolment;
                bool countdownEnabledForSignIn = !isEnrollment && AppSettingsRepository.GetInstance().CountdownEnabledForSignInOut;
                bool _countdownEnabled = countdownEnabledForEnrollment || countdownEnabledForSignIn;

                LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer -> Enabled -> " + _countdownEnabled.ToString());
                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer -> Enabled -> " + _countdownEnabled.ToString());



                //FULL COUNTDOWN
                //START OR SKIP
                if (_countdownEnabled)//configurable from admin counteroffer
                {
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());

                    // Stays true for the length of the countdown; the timeout timer skips its
                    // counting while it is true.
                    AppSettingsRepository.GetInstance().CountDownInProgress = true;

                    // If the constant is N, each tick lowers the number by one and the Nth tick
                    // reaches 0, so the face wait or the photo starts about N seconds after this
                    // call.
                    CountdownNumber = Constants.DeviceSettingDefaultValues.CAMERA_COUNTDOWN_TIMER;
                    CountdownVisible = true;
                    CameraOpacity = "0.25";//Use static cresource
                    // Cleared so that a face detected before the countdown cannot stop the timeout
                    // timer that is started after it.
                    _faceDetected = false;

                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> StartTimer");
                    LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> StartTimer");
                    // Device.StartTimer calls this callback every second for as long as it returns
                    // true; the exception handler below does not cover code inside the callback.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        //timer code goes here
                        CountdownNumber--;

                        if (CountdownNumber <= 0)
                        {
                            CountdownVisible = false;
                            CameraOpacity = "1";//Use static cresource

                            if (_isFaceDetection)
                            {
                                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> Await FaceDetection");
                                AppSettingsRepository.GetInstance().CountDownInProgress = false;//We dont have any background process to run while counterdown to get face detection

                                if (!isEnrollment)//When enrollment we dont need face recog to timout
                                {
                                    //Start Face Recognition Timout Timer
                                    StartFaceRecTimoutTimer();
                                }

                            }
                            else//Manual
                            {
                                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> TakePhoto");
                                AppSettingsRepository.GetInstance().CountDownInProgress = false;

                                _isManualPhotoCapture = true;
                                // Always passes false here, because this branch runs only when
                                // _isFaceDetection is false.
                                _customCamera.TakePhoto(_isFaceDetection);
                            }
                            AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> StopTimer");
                            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> EndTimer");
                            CountdownNumber = Constants.DeviceSettingDefaultValues.CAMERA_COUNTDOWN_TIMER;//reset for next use 
                            return false;
                        }
                        return true;// runs again, or false to stop
                    });
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());
                    AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> _isFaceDetection = " + _isFaceDetection.ToString());

                    // With the countdown off, the face path arms the timeout at once and the
                    // manual path captures straight away.
                    if (_isFaceDetection)//FR Call
                    {
                        if (!isEnrollment)//When enrollment we dont need face recog to timout
                        {
                            //Start Face Recognition Timout Timer
                            StartFaceRecTimoutTimer();
                        }

                    }
                    else//Manual
                    {
                        // Unlike the countdown branch, this calls CapturePhoto rather than
                        // TakePhoto and leaves _isManualPhotoCapture unchanged.
                        ManuallyCapturePhoto();
                    }
                }

            }
            catch (Exception e)
            {
                AppCenterLogging.LogEvent("CommonViewModel -> ShowCountdownTimer() -> Exception -> " + e.Message);
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ShowCountdownTimer -> Exception -> " + e.Message);
                AppCenterLogging.LogCrash(e);
            }
        }
        /// <summary>
        /// Each call increments the shared generation, so any earlier timeout timer returns false
        /// on its next tick and only the newest one can fire.
        /// </summary>
        private void StartFaceRecTimoutTimer()
        {
            AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer()");
            LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> StartTimer");

            int currentTime = 0;
            // Counted in seconds, since currentTime rises by one per one-second tick. For example,
            // a delay of 5 triggers TakePhoto on the fifth counted tick. A delay of 0 or less
            // never equals the count (which starts at 1), so only a detected face or a newer timer
            // ends it.
            int delay = AppSettingsRepository.GetInstance().FaceRecognitionDelay;
            int generation = ++_faceRecTimerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (generation != _faceRecTimerGeneration)
                {
                    return false;//A newer timeout timer has replaced this one
                }
                // Ticks that fall during a countdown or after the page is left are skipped without
                // counting, so the delay measures active waiting only.
                if (!AppSettingsRepository.GetInstance().CountDownInProgress && !LeftPage)
                {
                    //timer code goes here
                    currentTime++;
                    // The delay is checked before _faceDetected, so when both are true on the same
                    // tick a photo is still taken.
                    if (currentTime == delay)
                    {
                        AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer() -> Face Recognition Timed out");
                        LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Timer -> Face Recognition Timed out");
                        _isManualPhotoCapture = true;
                        _customCamera.TakePhoto(false);

                        return false;//Stopping timer
                    }
                    else if (_faceDetected)
                    {
                        AppCenterLogging.LogEvent("CommonViewModel -> StartFaceRecTimoutTimer() -> Face Recognition Timer Stopped Face Detected");
                        LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Timer -> Face Recognition Timer Stopped Face Detected");

                        return false;//Stopping timer
                    }

                    return true;// runs again, or false to stop
                }
                return true;
            });
        }


        /// <summary>
        /// Exceptions from the camera are logged locally and to AppCenter and then swallowed, so
        /// the caller carries on.
        /// </summary>
        protected void ManuallyCapturePhoto()
        {
            LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Manually taking the photo");
            try
            {
                _customCamera.CapturePhoto();
            }
            catch (Exception e)
            {
                LocalPropertiesStorage.WriteInLocalLog("CommonViewModel -> Exception thrown when manually taking photo->" + e.Message + e.StackTrace);
                AppCenterLogging.LogEvent("CommonViewModel -> Exception thrown when manually taking photo->" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// true shows loading but leaves IsDataReady as it was; false clears both loading flags and
        /// sets IsDataReady, and nothing here sets IsDataReady back to false.
        /// </summary>
        protected void StartLoading(bool isStartLoading)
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
    }
}
