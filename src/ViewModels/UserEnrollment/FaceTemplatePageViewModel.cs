/*
 * Runs the face-photo step of operative enrolment and editing: it shows camera prompts, waits for
 * the camera's "PhotoClicked" messages, checks each photo with the face detection service, and in
 * edit mode saves the new face template (and a Mifare card token when arriving from the card
 * scan). Progress is shared through the UserEnrolmentRepository singleton, which holds the step
 * counter, edit mode, user details and FaceTemplatePhoto. A one-second countdown runs beside the
 * camera; if no valid face arrives before FaceRecognitionDelay seconds, the page switches to
 * manual capture. The _faceDetected and _isManualPhotoCapture flags tie the countdown, the photo
 * check and the button layout together.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syrovex.Services;
using Syrovex.Utils;
using Syrovex.Helper;
using Syrovex.Core;
using Syrovex.Models.FacialRecognition;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using Syrovex.Messages;

namespace Syrovex.ViewModels.UserEnrollment
{
    public class FaceTemplatePageViewModel : CommonViewModel
    {
        /// <summary>
        /// Filled with the repository's current and total step, e.g. "Step 3 of 5 - Face Template".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Face Template";

        private readonly UserEnrolmentRepository _userEnrolmentRepository;
        private readonly IFaceDetectionService _faceDetectionService;

        /// <summary>
        /// Set once in the constructor from the NumberOfFaceDetection setting; it chooses between
        /// the automatic-detection layout and the manual capture button.
        /// </summary>
        private bool _isCamSupportFaceDetection;

        private string _cameraInfoText;
        public string CameraInfoText
        {
            get { return _cameraInfoText; }
            private set => SetProperty(ref _cameraInfoText, value);
        }

        private string _cameraButtonName;
        public string CameraButtonName
        {
            get { return _cameraButtonName; }
            private set => SetProperty(ref _cameraButtonName, value);
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            private set => SetProperty(ref _isBusy, value);
        }

        private bool _isCaptureButtonEnable;
        public bool IsCaptureButtonEnable
        {
            get { return _isCaptureButtonEnable; }
            private set => SetProperty(ref _isCaptureButtonEnable, value);
        }

        /// <summary>
        /// True unless this page was reached from "MifareScanPage". When false, saving also writes
        /// the Mifare token, cancelling warns that the card will be lost, and returning to edit
        /// pops two pages.
        /// </summary>
        private bool _isSingleStepUpdate;

        public DelegateCommand CapturePhotoCommand { get; }

        public FaceTemplatePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            ICustomCamera customCamera, IFaceDetectionService faceDetectionService, IDynamicAlertService dynamicAlert)
        {
            Initialize(navigationService, pageDialogService);
            _userEnrolmentRepository = UserEnrolmentRepository.GetInstance();
            _customCamera = customCamera;
            _faceDetectionService = faceDetectionService;
            _dynamicAlert = dynamicAlert;

            // The step counter moves only for a new enrolment; BackClicked undoes the same
            // increment, so the counter stays balanced, e.g. step 2 of 5 becomes "Step 3 of 5"
            // here and returns to 2 on Back.
            if (_userEnrolmentRepository.IsEditModeActive)
            {
                SubTitle = $"Edit Operative Details - {_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}";
            }
            else
            {
                _userEnrolmentRepository.CurrentStep++;
                SubTitle = string.Format(SUB_TITLE_FORMAT, UserEnrolmentRepository.GetInstance().CurrentStep, UserEnrolmentRepository.GetInstance().TotalSteps);
            }

            HeaderText = "Take Face Template photo";

            // Both capture and retake go through this one command; the button text decides which
            // one runs.
            CapturePhotoCommand = new DelegateCommand(CaptureOrResetPhotoClick, () => !IsBusy);

            _userEnrolmentRepository.IsCameraPageForEnrol = true;

            // Any positive setting counts as support; zero or a negative value makes the page
            // start in manual-capture layout.
            _isCamSupportFaceDetection = AppSettingsRepository.GetInstance().NumberOfFaceDetection > 0;
            _isManualPhotoCapture = false;
            _faceDetected = false;
            // Both flags are cleared first, so ResetUI picks the detection layout or the
            // capture-button layout purely from device support.
            ResetUI(false);
            StartTimer();
        }

        /// <summary>
        /// Each call starts a separate one-second timer with its own counter, so ResetUI(true)
        /// begins a new countdown from zero. On the tick where the counter reaches
        /// FaceRecognitionDelay the page switches to manual capture, e.g. with a delay of 10 the
        /// switch happens on the tenth tick. The timeout is checked before _faceDetected, so if
        /// both hold on the same tick the timeout wins. A delay of zero or below is never matched,
        /// and the timer then runs until a face is detected.
        /// </summary>
        private void StartTimer()
        {
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> StartTimer");
            AppCenterLogging.LogEvent("FaceTemplatePageView -> StartTimer");
            var currentTime = 0;
            var delay = AppSettingsRepository.GetInstance().FaceRecognitionDelay;
            Device.StartTimer(TimeSpan.FromSeconds(1),
              () =>
              {
                  currentTime++;
                  if (currentTime == delay)
                  {
                      LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> StartTimer -> Face Recognition Timed out");
                      AppCenterLogging.LogEvent("FaceTemplatePageView -> StartTimer -> Face Recognition Timed out");
                      // Lets OnPhotoTaken accept a photo with no valid face, and makes ResetUI
                      // show the Capture Photo button.
                      _isManualPhotoCapture = true;
                      ResetUI(false);
                      // Returning false stops Device.StartTimer from calling this callback again.
                      return false;
                  }
                  else if(_faceDetected)
                  {
                      LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> StartTimer -> Face Recognition Timer Stopped Face Detected");
                      AppCenterLogging.LogEvent("FaceTemplatePageView -> StartTimer -> Face Recognition Timer Stopped Face Detected");
                      return false;
                  }
                  else
                  {
                      return true;
                  }
              });
        }

        private void CaptureOrResetPhotoClick()
        {
            AppCenterLogging.LogEvent("FaceTemplatePage -> CaptureOrResetPhotoClick");
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> CaptureOrResetPhotoClick");
            // The button label doubles as the mode: "Capture Photo" is set only by ResetUI, while
            // "Retake Photo" is set by ResetUI in detection mode and by HandlePhoto after a photo
            // is accepted.
            if ("Capture Photo".Equals(CameraButtonName))
            {
                // IsBusy is raised before the capture call; it is cleared by the "PhotoClicked"
                // handler after OnPhotoTaken finishes.
                IsBusy = true;
                ManuallyCapturePhoto();
            }
            else
            {
                ResetPhotoAndUI();
            }
        }
        /// <summary>
        /// Picks the camera prompt and button state. A retake skips the manual branch, so on a
        /// detection-capable device the automatic layout and a fresh countdown come back even after
        /// an earlier timeout. The Next button is always disabled here; only HandlePhoto enables
        /// it.
        /// </summary>
        private void ResetUI(bool retakePhoto)
        {
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ResetUi -> CameraSupportFaceDetection " + _isCamSupportFaceDetection);
            AppCenterLogging.LogEvent("FaceTemplatePageView -> ResetUi -> CameraSupportFaceDetection " + _isCamSupportFaceDetection);
            if (_isManualPhotoCapture && !retakePhoto)
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ResetUi -> IsManualPhotoCapture");
                CameraInfoText = "Please place face in the highlighted camera area and press the ‘Capture Photo’ button";
                CameraButtonName = "Capture Photo";
                IsCaptureButtonEnable = true;
            }
            else if (_isCamSupportFaceDetection)
            {
                CameraInfoText = "Please place face in the highlighted camera area";
                CameraButtonName = "Retake Photo";
                // In automatic mode the button stays disabled until HandlePhoto accepts a photo
                // and relabels it for retaking.
                IsCaptureButtonEnable = false;

                if (retakePhoto)
                {
                    StartTimer();
                }
            }
            else
            {
                CameraInfoText = "Please place face in the highlighted camera area and press the ‘Capture Photo’ button";
                CameraButtonName = "Capture Photo";
                IsCaptureButtonEnable = true;
            }

            IsNextButtonEnable = false;
        }


        private void ResetPhotoAndUI()
        {
            AppCenterLogging.LogEvent("FaceTemplatePage -> ResetPhotoAndUI()");
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> ResetPhotoAndUi");
            // Clears the stored photo and the detection flag before the camera is reset, so
            // neither the countdown nor Next sees the rejected photo.
            _userEnrolmentRepository.FaceTemplatePhoto = null;
            _faceDetected = false;
            ShowCountdownTimer(_isCamSupportFaceDetection, !_userEnrolmentRepository.IsEditModeActive);
            _customCamera.RetakePhoto();
            ResetUI(true);
        }

        private void RegisterMessagingCenter()
        {
            MessagingCenter.Subscribe<CameraCaptureMessage>(this, "PhotoClicked",
                (message) =>
                {
                    // Only CameraStatus.VerifyingImage is handled; every other status is ignored.
                    // IsBusy covers the whole verification so the command cannot be run while a
                    // photo is being checked.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var cameraEvent = message.CameraMessageStatus;
                        switch (cameraEvent)
                        {
                            case CameraStatus.VerifyingImage:
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    IsBusy = true;
                                    await OnPhotoTaken();
                                    IsBusy = false;
                                });
                                break;

                            default:
                                break;

                        }

                    });

                });
        }

        /// <summary>
        /// Resizes the captured photo in the repository, then accepts it if exactly one face is
        /// valid, or any photo in manual mode, and otherwise shows the detection errors and
        /// restarts capture. Going offline discards the photo before detection is tried.
        /// </summary>
        private async Task OnPhotoTaken()
        {
            AppCenterLogging.LogEvent("FaceTemplatePage -> OnPhotoTaken");
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> OnPhotoTaken");

            //First resize the image to save space and upload faster
            _userEnrolmentRepository.FaceTemplatePhoto = CommonUtil.ResizeImage(_userEnrolmentRepository.FaceTemplatePhoto, 600, 600, 50);

            if (!DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "This device is currently offline. To " +
                        (_userEnrolmentRepository.IsEditModeActive ? "edit face template" : "enrol using Facial Recognition")
                        + "  please ensure the device is online.", "Ok");
                ResetPhotoAndUI();
                return;
            }
            var faces = await _faceDetectionService.DetectFaces(_userEnrolmentRepository.FaceTemplatePhoto);

            // Counts only valid faces, so a result with two faces of which one is valid is
            // accepted, while one face that fails checks goes to the error message.
            if (faces != null && faces.Where(f => f.IsValid).Count() == 1)
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> OnPhotoTaken -> Face Detected");
                AppCenterLogging.LogEvent("FaceTemplatePageView -> OnPhotoTaken -> Face Detected");
                _faceDetected = true;
                await HandlePhoto();
            }
            else if (_isManualPhotoCapture)
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> OnPhotoTaken -> Face not detected Manual Photo Capture");
                AppCenterLogging.LogEvent("FaceTemplatePageView -> OnPhotoTaken -> Face not detected Manual Photo Capture");
                await HandlePhoto();
            }
            else
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> OnPhotoTaken -> Face detection errors");
                AppCenterLogging.LogEvent("FaceTemplatePageView -> OnPhotoTaken -> Face detection errors");
                // Setting the flag here stops a running countdown on its next tick;
                // ResetPhotoAndUI then clears it again, and ResetUI(true) starts a new countdown
                // on detection-capable devices.
                _faceDetected = true;
                await _pageDialogService.DisplayAlertAsync("Alert", CreateFacesError(faces), "Ok");
                ResetPhotoAndUI();
            }
        }

        /// <summary>
        /// Builds a multi-line message that always ends with "Please try again". It checks the
        /// total face count, not the valid count: null means no server response, an empty list
        /// means no face, more than one entry means too many faces, and a single face lists one
        /// line per error.
        /// </summary>
        private string CreateFacesError(List<FaceDetectionResult> faces)
        {
            var builder = new StringBuilder();
            if (faces == null)
            {
                builder.AppendLine("Device is unable to verify the image, could not receive a response from the server at this time.");
            }
            else if (!faces.Any())
            {
                builder.AppendLine("No face detected.");
            }
            else if (faces.Count > 1)
            {
                builder.AppendLine("Too many faces.");
            }
            else
            {
                // Error keys without a case below add no line, so a face whose errors are all of
                // other kinds gets only the closing line.
                foreach (var error in faces[0].Errors)
                {
                    switch (error.Key)
                    {
                        case FaceDetectionError.Brightness:
                            // Any value other than TooHigh is treated as too dark.
                            builder.AppendLine(error.Value == FaceDetectionErrorValue.TooHigh
                                ? "Photo is too bright."
                                : "Photo is not bright enough.");
                            break;

                        case FaceDetectionError.FaceIsNotSharp:
                            builder.AppendLine("Photo is not sharp enough.");
                            break;

                        case FaceDetectionError.FaceSize:
                            // Any value other than TooHigh is treated as the face being too far
                            // away.
                            builder.AppendLine(error.Value == FaceDetectionErrorValue.TooHigh
                                ? "Face is too close."
                                : "Face is too far.");
                            break;

                        case FaceDetectionError.FaceIsCropped:
                            builder.AppendLine("Face is not in the center.");
                            break;
                    }
                }
            }
            builder.AppendLine("Please try again");
            return builder.ToString();
        }

        /// <summary>
        /// Accepts the current photo. In edit mode, if the user already has a facial recognition
        /// token, the operator must confirm replacing it; answering "No" returns to the edit
        /// screen. The page is then set to the taken state, with Retake and Next both enabled.
        /// </summary>
        private async Task HandlePhoto()
        {
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> HandlePhoto");
            AppCenterLogging.LogEvent("FaceTemplatePageView -> HandlePhoto");

            // The database lookup runs only in edit mode because of the && short-circuit; a new
            // enrolment never has an existing token to replace.
            var isUserHasFaceToken = _userEnrolmentRepository.IsEditModeActive &&
 await _database.IsUserHasToken(_userEnrolmentRepository.UserID, TokenTypes.FacialRecognitionToken);

            if (isUserHasFaceToken &&
                !await _pageDialogService.DisplayAlertAsync("Alert", "Operative already has a face template associated to them. Adding a new template will make the previous one inactive. Are you sure you want to continue?",
                    "Yes", "No"))
            {
                await GoBackToEdit();
            }

            CameraInfoText = "Photo has been successfully taken";
            CameraButtonName = "Retake Photo";
            IsCaptureButtonEnable = true;
            IsNextButtonEnable = true;
        }

        /// <summary>
        /// In edit mode the tokens are saved here, and the sync check comes first so nothing is
        /// written while a data sync runs. A new enrolment moves on to PhotoCapturePage, leaving
        /// the face photo in the repository.
        /// </summary>
        public override async void NextClicked()
        {
            AppCenterLogging.LogEvent("FaceTemplatePage -> NextClicked()");

            if (ShouldContinue())
            {
                if (_userEnrolmentRepository.IsEditModeActive)
                {

                    if (AlertIfSyncIsRunning())
                        return;

                    IsBusy = true;
                    await UpdateTokenAndNavigateBack();
                    IsBusy = false;
                }
                else
                {
                    await _navigationService.NavigateAsync("PhotoCapturePage");
                }
            }
        }

        private async Task UpdateTokenAndNavigateBack()
        {
            // The face token is written first. The Mifare token is written only when the face
            // token succeeded and the page was reached from the card scan, so a failed face update
            // never touches the card.
            var isSuccess = await TryUpdateFacialRecognitionToken() && (_isSingleStepUpdate || await TryUpdateMifareToken());
            if (isSuccess)
            {
                // The message matches what was written, e.g. "Face Template and Mifare card have
                // been updated successfully." for the two-step update.
                string message = "Face Template " + (_isSingleStepUpdate ? "has" : "and Mifare card have") + " been updated successfully.";
                await _pageDialogService.DisplayAlertAsync("Message", message, "Ok");
                await GoBackToEdit();
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                // Any failure drops back to the navigation root.
                await _navigationService.GoBackToRootAsync();
            }
        }

        /// <summary>
        /// Replaces or creates the stored Mifare token for this user and device. A failure is
        /// logged with the user's name and id, and the result is returned so the caller can stop.
        /// </summary>
        private async Task<bool> TryUpdateMifareToken()
        {
            var isSuccess = await _database.SubstituteOrCreateMifareToken(_userEnrolmentRepository.MifareCardModel,
                _userEnrolmentRepository.UserID, LocalPropertiesStorage.GetDeviceId());

            if (!isSuccess)
            {
                LocalPropertiesStorage.WriteInLocalLog($"Mifare token update failed for user:" +
                    $"{_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}, " +
                    $"Id:{_userEnrolmentRepository.UserID}");
                AppCenterLogging.LogEvent($"FaceTemplatePageView -> TryUpdateMifareToken() -> Mifare token update failed for user:" +
                    $"{_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}, " +
                    $"Id:{_userEnrolmentRepository.UserID}");
            }

            return isSuccess;
        }

        /// <summary>
        /// Same pattern as TryUpdateMifareToken, saving the resized face photo as the user's facial
        /// recognition token.
        /// </summary>
        private async Task<bool> TryUpdateFacialRecognitionToken()
        {
            var isSuccess = await _database.SubstituteOrCreateFacialRecognitionToken(_userEnrolmentRepository.FaceTemplatePhoto,
                _userEnrolmentRepository.UserID, LocalPropertiesStorage.GetDeviceId());

            if (!isSuccess)
            {
                LocalPropertiesStorage.WriteInLocalLog($"Facial Recognition token update failed for user:" +
                    $"{_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}, " +
                    $"Id:{_userEnrolmentRepository.UserID}");
                AppCenterLogging.LogEvent($"FaceTemplatePageView -> TryUpdateFacialRecognitionToken() -> Facial Recognition token update failed for user:" +
                    $"{_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}, " +
                    $"Id:{_userEnrolmentRepository.UserID}");
            }

            return isSuccess;
        }


        public override async void CancelClicked()
        {
            AppCenterLogging.LogEvent("FaceTemplatePageView -> CancelClicked");

            // A single-step edit cancels through the base class without a prompt. In the two-step
            // case the operator must confirm, because the scanned NFC card would be discarded.
            if (_isSingleStepUpdate)
                base.CancelClicked();
            else if (await _pageDialogService.DisplayAlertAsync("Alert", "Are you sure you want to cancel? NFC Card added on the previous screen will not be added.",
                    "Yes", "No"))
                CancelYesClicked();
        }

        public override void CancelYesClicked()
        {
            // Clears all enrolment state in the repository before the base cancel navigation runs.
            _userEnrolmentRepository.Reset();
            base.CancelYesClicked();
        }

        public override void BackClicked()
        {
            AppCenterLogging.LogEvent("FaceTemplatePage -> BackClicked");
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> BackClicked");

            if (!_userEnrolmentRepository.IsEditModeActive)
            {
                _userEnrolmentRepository.CurrentStep--;
            }
            base.BackClicked();
        }


        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Unsubscribing here matches the subscription made on each OnNavigatedTo, so returning
            // to this page never registers the handler twice.
            MessagingCenter.Unsubscribe<CameraCaptureMessage>(this, "PhotoClicked");
            _customCamera.CloseCamera();
            _customCamera.ResetCamera();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> OnNavigatedTo");
            AppCenterLogging.LogEvent("FaceTemplatePageView -> OnNavigatedTo");

            // Alert user if 'facial recognition is turned off' through Portal
            if (!AppSettingsRepository.GetInstance().IsFacialRecognition)
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Facial Recognition is not turned on for this device. Please contact system administrator", "Ok");
                await _navigationService.GoBackAsync();
                return;
            }
            // Any other or missing "Page" parameter counts as a single-step update.
            _isSingleStepUpdate = !"MifareScanPage".Equals(parameters["Page"]);
            SetupUi();

            if (_userEnrolmentRepository.IsEditModeActive &&
                    AppSettingsRepository.GetInstance().IsFacialRecognition || !_userEnrolmentRepository.IsEditModeActive)
            {
                ShowCountdownTimer(_isCamSupportFaceDetection, !_userEnrolmentRepository.IsEditModeActive);
            }


            // Initialise Camera via Message Center
            MessagingCenter.Send(new CameraCaptureInitMessage(), "InitCamera");

            // Register for Camera Photo Event
            RegisterMessagingCenter();
            StartLoading(false);
            LocalPropertiesStorage.WriteInLocalLog("FaceTemplatePageView -> RegisterMessagingCenter -> CameraCaptureInitMessage");
            AppCenterLogging.LogEvent("FaceTemplatePageView -> RegisterMessagingCenter -> CameraCaptureInitMessage");
        }

        private void SetupUi()
        {
            NextButtonText = _userEnrolmentRepository.IsEditModeActive ? "Save" : "Next";
        }

        /// <summary>
        /// A single-step update pops one page. The two-step path climbs two levels, past this page
        /// and the card scan page.
        /// </summary>
        private Task GoBackToEdit()
        {
            if (_isSingleStepUpdate)
                return _navigationService.GoBackAsync();
            else
                return _navigationService.NavigateAsync($"../../");
        }

        /// <summary>
        /// Returns true after showing a sync warning, so the caller can abort the save.
        /// </summary>
        private bool AlertIfSyncIsRunning()
        {
            if (LocalPropertiesStorage.GetIsSyncRunning())
            {
                _dynamicAlert.ShowIconDialog("Sync In Progress", "Data sync in progress... please wait for sync to complete.", Core.IconType.OrangeExclamation, false, 5, "OK", "");
                return true;
            }
            return false;
        }
    }
}
