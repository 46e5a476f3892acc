/*
 * View model for the profile-photo-and-signature page, which is the last step of a multi-page user
 * enrolment and also serves as a photo editor for an existing user. All wizard data lives in the
 * shared UserEnrolmentRepository singleton: this page reads it to preload a photo and writes the
 * photo, token type and user id back into it. In edit mode, Finish writes a newly captured photo
 * to the database. In enrol mode, Finish reads the signature pad and checks that a photo and a
 * signature exist. If a background database sync is running, it defers the save until a sync
 * message arrives. Otherwise it stores the user through EnrolmentHelper, sends optional mobile and
 * email verification requests, resets the repository and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syrovex.Core;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace Syrovex.ViewModels.UserEnrollment
{
    /// <summary>
    /// Acts in one of two modes, chosen by UserEnrolmentRepository.IsEditModeActive and applied in
    /// OnNavigatedTo. Buttons, texts and the Finish path all depend on that mode.
    /// </summary>
    public class PhotoCapturePageViewModel : CommonViewModel
    {
        /// <summary>
        /// Database id of the newly saved user. It is zero until SaveEnrolUserDataInDB inserts the
        /// user row. A value above zero is required before any verification request is sent, and it
        /// lets a failed save delete the partial user.
        /// </summary>
        public int userID;
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Profile Picture and Signature";
        private UserEnrolmentRepository _userEnrolmentRepository;
        /// <summary>
        /// Becomes true only after a camera capture. Photos preloaded in OnNavigatedTo leave it
        /// false, so in edit mode Save writes to the database only after the user takes a new
        /// photo.
        /// </summary>
        private bool _isUserPhotoUpdated = false;
        /// <summary>
        /// Filled by GetClientCreditLimits just before mobile verification. It is false whenever
        /// the limits could not be read.
        /// </summary>
        public bool IsClientCreditNotExceeded { get; set; }
        private IFingerprintCaptureService _fingerprintCaptureService;
        /// <summary>
        /// Country record matched against the enrolled user's MobileCountryId after a successful
        /// save. Mobile verification is skipped while this is null or its is_verification flag is
        /// not true.
        /// </summary>
        public AddressModel PickerSelectedItem;

        /// <summary>
        /// PNG bytes read from the signature pad when Finish is pressed. They are reset to null on
        /// every read, so null means no pad was found or reading failed, and FinishClick treats
        /// that as "not signed".
        /// </summary>
        private byte[] _signatureImage;
        private bool _isClearSignatureButtonEnable = false;
        public bool IsClearSignatureButtonEnable
        {
            get => _isClearSignatureButtonEnable;
            set => SetProperty(ref _isClearSignatureButtonEnable, value);
        }

        private bool _IsSignHereTextVisible = true;
        public bool IsSignHereTextVisible
        {
            get => _IsSignHereTextVisible;
            set => SetProperty(ref _IsSignHereTextVisible, value);
        }

        private bool _isSignatureRequired = true;
        public bool IsSignatureRequired
        {
            get => _isSignatureRequired;
            set => SetProperty(ref _isSignatureRequired, value);
        }

        /// <summary>
        /// Set when Finish was deferred because a sync was running. OnSyncStop resumes the
        /// enrolment only while this is true, so sync messages arriving at other times do nothing
        /// beyond hiding the banner.
        /// </summary>
        private bool _isShowSyncStatus;

        private bool _isSyncMessageVisible = false;
        public bool IsSyncMessageVisible
        {
            get => _isSyncMessageVisible;
            set => SetProperty(ref _isSyncMessageVisible, value);
        }

        private string _syncMessage = "Data sync in progress... please wait.";
        public string SyncMessage
        {
            get => _syncMessage;
            set => SetProperty(ref _syncMessage, value);
        }

        /// <summary>
        /// Every assignment, including preloaded card and face photos, goes through the resize
        /// check below. With a threshold of 200000 bytes, a 350000-byte image is resized to the
        /// configured square size and quality, while a 150000-byte image or a null value is stored
        /// unchanged.
        /// </summary>
        private byte[] _profilePic;
        public byte[] ProfilePic
        {
            get => _profilePic;
            set
            {
                var appSettings = AppSettingsRepository.GetInstance();
                value = (appSettings.ResizeProfileImage && (value != null) && value.Length > appSettings.ReszieImageMaxThreshold) ?
                    CommonUtil.ResizeImage(value, appSettings.ResizeProfileImageWidthHeight, appSettings.ResizeProfileImageWidthHeight, appSettings.ResizeProfileImageQuality) : value;

                SetProperty(ref _profilePic, value);
            }
        }

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        private string _clearSignatureOrBackText;
        public string ClearSignatureOrBackText
        {
            get => _clearSignatureOrBackText;
            set => SetProperty(ref _clearSignatureOrBackText, value);
        }

        /// <summary>
        /// Also quoted in the missing-photo alert, so the alert names the same label the user sees
        /// on the button.
        /// </summary>
        public string TakePhotoButtonText => IsTablet ? "Take Profile Photo" : "Take Photo";
        IRestService restService;
        public DelegateCommand CapturePhotoCommand { get; set; }
        public DelegateCommand SignCompletedCommand { get; set; }
        public DelegateCommand<ContentView> ClearSignatureCommand { get; set; }
        public DelegateCommand<ContentView> FinishCommand { get; set; }

        /// <summary>
        /// Each construction advances the shared step counter, and BackClicked in enrol mode steps
        /// it back, which keeps the counter in line with the page stack.
        /// </summary>
        public PhotoCapturePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
                                        IFingerprintCaptureService fingerprintCaptureService, IDynamicAlertService dynamicAlert) : base()
        {
            this.Initialize(navigationService, pageDialogService);
            _userEnrolmentRepository = UserEnrolmentRepository.GetInstance();
            // Example: with CurrentStep 3 and TotalSteps 4 before this page, the counter becomes 4
            // and the subtitle reads "Step 4 of 4 - Profile Picture and Signature". Edit mode
            // shows the user's name instead.
            _userEnrolmentRepository.CurrentStep += 1;

            if (_userEnrolmentRepository.IsEditModeActive)
                this.SubTitle = "Edit Operative Details - " + _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName;
            else
                this.SubTitle = string.Format(SUB_TITLE_FORMAT, UserEnrolmentRepository.GetInstance().CurrentStep, UserEnrolmentRepository.GetInstance().TotalSteps);

            this._fingerprintCaptureService = fingerprintCaptureService;


            CapturePhotoCommand = new DelegateCommand(async () => await this.CapturePhotoClick());
            FinishCommand = new DelegateCommand<ContentView>(this.FinishClick);
            ClearSignatureCommand = new DelegateCommand<ContentView>(this.ClearSignatureClicked);
            SignCompletedCommand = new DelegateCommand(OnSignCompleted);
            restService = new RestService();
            _userEnrolmentRepository.IsCameraPageForEnrol = true;
            this._dynamicAlert = dynamicAlert;
        }

        /// <summary>
        /// Cancelling abandons the whole enrolment. Captured fingerprints are cleared only for
        /// sensor enrolment, and the repository is wiped before the base class handles the cancel.
        /// </summary>
        public override void CancelYesClicked()
        {
            if (_userEnrolmentRepository.IsEnrolUsingSensorNotManual)
                _fingerprintCaptureService.ResetFingerprintRepository();
            _userEnrolmentRepository.Reset();
            base.CancelYesClicked();
        }

        private async Task CapturePhotoClick()
        {
            try
            {
                AppCenterLogging.LogEvent("PhotoCapturePage -> CapturePhotoClick");
                // Devices without a usable camera get an alert and no change to ProfilePic.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await this._pageDialogService.DisplayAlertAsync("No Camera", ":( No camera avaialble.", "OK");
                    return;
                }

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    DefaultCamera = CameraDevice.Front,
                    Directory = "Sample",
                    Name = "test.jpg",
                    AllowCropping = true,
                    SaveMetaData = false
                });

                // Plugin.Media returns null when the user backs out of the camera, which leaves
                // the current photo as it was.
                if (file == null)
                    return;
                Stream stream = file.GetStream();

                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    // Assigned through the property rather than the field, so large captures are
                    // resized before they are stored.
                    ProfilePic = ms.ToArray();
                }
                // Marks the photo for saving in edit mode, and enables Finish even before a
                // signature exists. FinishClick still demands a signature in enrol mode.
                _isUserPhotoUpdated = true;
                file.Dispose();
                IsNextButtonEnable = true;
            }
            catch (Exception e)
            {
                AppCenterLogging.LogCrash(e);
                LocalPropertiesStorage.WriteInLocalLog("ProfleCapturePhotoClick->Exception " + e.StackTrace);
            }
        }

        /// <summary>
        /// The same button reads "Back" in edit mode and "Clear Signature" in enrol mode. It does
        /// nothing while disabled, which in enrol mode lasts until the first stroke is completed.
        /// </summary>
        private void ClearSignatureClicked(ContentView contentView)
        {
            AppCenterLogging.LogEvent("PhotoCapturePage -> ClearSignatureClicked");
            if (IsClearSignatureButtonEnable)
            {
                // In edit mode this navigates back. The lines below still run, leaving Finish
                // enabled in edit mode and disabled in enrol mode until the user signs again.
                if (_userEnrolmentRepository.IsEditModeActive)
                {
                    this.BackClicked();
                }
                this.IsClearSignatureButtonEnable = false;
                this.IsNextButtonEnable = _userEnrolmentRepository.IsEditModeActive;
                this.IsSignHereTextVisible = true;
                if (contentView != null)
                {
                    // The pad is found by its name inside the view passed as the command
                    // parameter, so that name must match the page layout. A missing pad just skips
                    // the clear.
                    SignaturePadView signatureView = contentView.FindByName<SignaturePadView>("SignaturePadEnrolView");
                    if(signatureView != null)
                    {
                        signatureView.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Raised when the user finishes a stroke on the pad. It hides the "sign here" hint and
        /// enables both Clear and Finish.
        /// </summary>
        private void OnSignCompleted()
        {
            IsSignHereTextVisible = false;
            IsClearSignatureButtonEnable = true;
            IsNextButtonEnable = true;
        }

        /// <summary>
        /// Reads the pad passed in from the page into _signatureImage. A null view, a missing pad
        /// or an exception all leave it null; exceptions are logged rather than shown.
        /// </summary>
        private async Task GetUserSignature(ContentView contentView)
        {
            _signatureImage = null;
            if (contentView != null)
            {
                try
                {
                    SignaturePadView signature = contentView.FindByName<SignaturePadView>("SignaturePadEnrolView");

                    if(signature != null)
                    {
                        using (Stream imageStream = await signature.GetImageStreamAsync(SignatureImageFormat.Png))
                        {
                            _signatureImage = await CommonUtil.ImageStreamToByte(imageStream);
                        }
                    }
                }
                catch (Exception e)
                {
                    AppCenterLogging.LogCrash(e);
                    LocalPropertiesStorage.WriteInLocalLog("GetUserSignature-> Exception : " + e.Message + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// async void because it is the target of a DelegateCommand. The base-class ShouldContinue
        /// check gates both modes. In edit mode no signature is read.
        /// </summary>
        private async void FinishClick(ContentView contentView)
        {
            AppCenterLogging.LogEvent("PhotoCapturePage -> FinishClick");
            if (this.ShouldContinue())
            {
                if (_userEnrolmentRepository.IsEditModeActive)
                {
                    await this.UpdateUserInfo();
                }
                else
                {
                    // IsNextButtonEnable doubles as a re-entry guard, because it is turned off at
                    // the save step below. A second tap during a save does nothing.
                    if (IsNextButtonEnable)
                    {
                        await this.GetUserSignature(contentView);
                        // The photo is copied into the repository before the null check, so a
                        // missing photo is stored as null there too.
                        _userEnrolmentRepository.CapturePhoto = ProfilePic;
                        if (_userEnrolmentRepository.CapturePhoto == null)
                        {
                            await this._pageDialogService.DisplayAlertAsync("Alert",
                                "Please capture your photo by clicking on '" + TakePhotoButtonText + "'", "Ok");
                            // Disabling Finish on a missing photo or signature forces a new
                            // capture or stroke, each of which turns it back on.
                            this.IsNextButtonEnable = false;
                            return;
                        }

                        if (_signatureImage == null)
                        {
                            await this._pageDialogService.DisplayAlertAsync("Alert",
                                                        "Please sign to accept the site rules.", "Ok");
                            this.IsNextButtonEnable = false;
                            return;
                        }

                        // Switched off before any save or sync check so the user cannot start a
                        // second enrolment while this one runs. UpdateNewEnrolUser turns it on
                        // again when it finishes.
                        this.IsNextButtonEnable = false;

                        // This is done to make sure Database synchronise done before enrolling the user.
                        // As the DB synch might be started in the background.
                        if (LocalPropertiesStorage.GetIsSyncRunning())
                        {
                            _isShowSyncStatus = true;
                            this.IsSyncMessageVisible = true;
                            bool result = await this._dynamicAlert.ShowIconDialog("Sync In Progress", "Data sync in progress... please wait or cancel sync.",
                                                                        IconType.OrangeExclamation, false, 5, "Wait", "Cancel Sync");
                            // A false result means the user chose "Cancel Sync" rather than
                            // "Wait".
                            if (!result)
                            {
                                // AttemptSyncCancel returning false means the sync cannot be
                                // stopped. The user is told, and the deferred save still waits for
                                // the sync to finish.
                                var isCanceling = DatabaseSyncHelper.AttemptSyncCancel();
                                if (!isCanceling)
                                {
                                    await this._dynamicAlert.ShowIconDialog("Sync In Progress",
                                                                    "Sorry, but sync is at critical stage and can't be cancelled.",
                                                                        IconType.OrangeExclamation, false, 5, "OK", "");
                                }
                                else
                                {
                                    this.SyncMessage = "Data sync cancel in progress... please wait.";
                                }
                            }
                            return;
                        }
                        _isShowSyncStatus = false;
                        // The flag is cleared first so that a later sync message does not run this
                        // save a second time.
                        await UpdateNewEnrolUser();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the database save. On success it announces the registration, sends verification
        /// requests, clears fingerprint and repository state and returns to the root page. The
        /// repository is reset only after the verification calls, because they read its name,
        /// mobile, email and temporary guid.
        /// </summary>
        private async Task UpdateNewEnrolUser()
        {
            bool isSaved = await SaveEnrolUserDataInDB();
            if (isSaved)
            {
                string message = string.Format("Congratulations {0} you have successfully been registered on this site, " +
                        "but you have not yet been signed-in. Please sign-in now.", $"{_userEnrolmentRepository.FirstName} {_userEnrolmentRepository.LastName}");
                await this._pageDialogService.DisplayAlertAsync("Alert", message, "Ok");
                this.IsNextButtonEnable = true;
                // Marks the local database as changed, and logs the token type chosen during the
                // save along with the user's name and supplier.
                LocalPropertiesStorage.SaveIsDBHasChanges(true);              
                LocalPropertiesStorage.WriteInLocalLog("New Enrollment completed - UserGuid:" + CommonUtil.GetHyphenSeparatedHexGuid(_userEnrolmentRepository.UserGuid) +
                    ", Name:" + _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName +
                    ", SupplierID:" + _userEnrolmentRepository.SupplierID + ", SupplierName:" + _userEnrolmentRepository.SupplierName +
                    ", TokenTypeId:" + _userEnrolmentRepository.TokenTypeId);
                // Builds the active countries sorted by name, or an empty list if none are
                // returned. The user's MobileCountryId is then matched against country_id. No
                // match gives null, and mobile verification is skipped.
                var dataofCountries = await this._database.GetAllAddresCountries();
                List<AddressModel> CountryList = new List<AddressModel>();
                if (dataofCountries != null)
                {
                    dataofCountries = dataofCountries.Where(x => x.is_active).OrderBy(x => x.country_name).ToList();
                    CountryList = new List<AddressModel>(dataofCountries.ToList());
                }

                this.PickerSelectedItem = CountryList.Where(x => x.country_id == Convert.ToInt64(_userEnrolmentRepository.MobileCountryId)).FirstOrDefault();
                // Credit limits must be loaded before MobileVerificationClickedCommandEvent, which
                // reads IsClientCreditNotExceeded.
                await GetClientCreditLimits();
                await MobileVerificationClickedCommandEvent();
                await EmailVerificationClickedCommandEvent();

                if (_userEnrolmentRepository.IsEnrolUsingSensorNotManual)
                    _fingerprintCaptureService.ResetFingerprintRepository();

                _userEnrolmentRepository.Reset();
                await this._navigationService.GoBackToRootAsync();
            }
            else
            {
                // On failure the partially saved user is deleted, but only if the user row was
                // inserted. A failure at the supplier step leaves userID at zero. The repository
                // is not reset here.
                if(userID != 0)
                {
                    await this._database.DeleteUserData(userID);
                }
                await this._navigationService.GoBackToRootAsync();
                IsNextButtonEnable = true;
            }
        }

        /// <summary>
        /// Edit-mode save. It writes the photo only if one was captured on this visit. Success
        /// stores it in the repository and goes back one page; a database failure alerts and
        /// returns to the root page.
        /// </summary>
        private async Task UpdateUserInfo()
        {
            if (_isUserPhotoUpdated)
            {
                bool isPhotoUpdated = await this._database.UpdateUserPhoto(_userEnrolmentRepository.UserID,ProfilePic);
                if (isPhotoUpdated)
                {
                    LocalPropertiesStorage.SaveIsDBHasChanges(true);
                    await this._pageDialogService.DisplayAlertAsync("Message", "Photo has been updated successfully.", "Ok");
                    _userEnrolmentRepository.ProfilePhoto = ProfilePic;
                    await this._navigationService.GoBackAsync();
                }
                else
                {
                    await this._pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                    await this._navigationService.GoBackToRootAsync();
                }
            }
            else
            {
                await this._pageDialogService.DisplayAlertAsync("Message", "No Information has been updated", "Ok");
            }
        }

        /// <summary>
        /// Inserts the enrolment step by step: the supplier first, whose id the user insert needs,
        /// then the user, whose id every later token insert needs. Any failed step logs, alerts and
        /// returns false without undoing earlier steps; the caller handles that through userID. Any
        /// exception gives a generic alert and false.
        /// </summary>
        private async Task<bool> SaveEnrolUserDataInDB()
        {
            try
            {
                int deviceId = LocalPropertiesStorage.GetDeviceId();
                EnrolmentHelper enrolmentDBManager = new EnrolmentHelper();
                int supplierId = await enrolmentDBManager.SaveAndGetSupplierID();

                // A negative id from the helper signals a failed insert. The same convention
                // applies to the user id below.
                if (supplierId < 0)
                {
                    LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at insert supplier for User:" +
                        _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                    await this._pageDialogService.DisplayAlertAsync("Alert",
                        "An unexpected error occurred when trying to save contractor details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                        , "Ok");
                    return false;
                }

                int userId = await enrolmentDBManager.SaveAndGetUserID(supplierId);
                if (userId < 0)
                {
                    LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update users for User:" +
                        _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                    await this._pageDialogService.DisplayAlertAsync("Alert",
                        "An unexpected error occurred when trying to save user details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                        , "Ok");
                    return false;
                }
                // Kept in the field so that UpdateNewEnrolUser can delete the user on a later
                // failure and the verification calls can check for a saved user.
                userID = userId;

                // The signature is saved as a token for every new enrolment. FinishClick has
                // already ensured it is not null.
                bool isSign = await enrolmentDBManager.InsertUserSignatureToken(userId, deviceId, _signatureImage);
                if (!isSign)
                {
                    LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at insert user_tokens for User:" +
                        _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                    await this._pageDialogService.DisplayAlertAsync("Alert",
                        "An unexpected error occurred when trying to save user details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                        , "Ok");
                    return false;
                }

                // The location update runs only when the repository asks for a data-protection
                // update.
                if (_userEnrolmentRepository.IsUpdateDataProtection)
                {
                    bool isDataProtectionUpdated = await enrolmentDBManager.UpdateUserLocation(userId);
                    if (!isDataProtectionUpdated)
                    {
                        LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update user_locations for User:" +
                            _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                        await this._pageDialogService.DisplayAlertAsync("Alert",
                            "An unexpected error occurred when trying to save user location details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                            , "Ok");
                        return false;
                    }
                }

                // The token type recorded in the repository is 20 for sensor enrolment and 41 for
                // manual enrolment. It is set before the token save and written to the log after a
                // successful enrolment.
                if (_userEnrolmentRepository.IsEnrolUsingSensorNotManual)
                {
                    _userEnrolmentRepository.TokenTypeId = 20;

                    FingerprintEnrolStatus fingerPrintStatus = await _fingerprintCaptureService.SaveFingerprintInDB(userId);
                    switch (fingerPrintStatus)
                    {
                        // Database and sensor failures ask the user to reboot the device. Any
                        // status other than the three named falls to the default branch, which
                        // shows a capture error without a log entry.
                        case FingerprintEnrolStatus.ErrorForFPDatabase:
                            LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update fingerprint to DB for User:" +
                                _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                            await this._pageDialogService.DisplayAlertAsync("Alert",
                                "An unexpected error occurred when trying to save fingerprint templates in database.\nPlease reboot device and enrol again. If problem persists contact Syrovex support."
                                , "Ok");
                            return false;
                        case FingerprintEnrolStatus.ErrorForFPSensor:
                            LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update fingerprint to sensor for User:" +
                                _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                            await this._pageDialogService.DisplayAlertAsync("Alert",
                                "An unexpected error occurred when trying to save fingerprint templates in fingerprint sensor.\nPlease reboot device and enrol again. If problem persists contact Syrovex support."
                                , "Ok");
                            return false;
                        case FingerprintEnrolStatus.SuccessfullySaved:
                            break;
                        default:
                            await this._pageDialogService.DisplayAlertAsync("Alert",
                                "An error occurred with the sensor whilst capturing fingerprint template. Please try again.", "Ok");
                            return false;
                    }
                }
                else
                {
                    _userEnrolmentRepository.TokenTypeId = 41;
                    bool isManualTokenAdded = await enrolmentDBManager.InsertUserManualToken(userId, deviceId);
                    if (!isManualTokenAdded)
                    {
                        LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update manual token for User:" +
                            _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                        await this._pageDialogService.DisplayAlertAsync("Alert",
                            "An unexpected error occurred when trying to save user manual token details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                            , "Ok");
                        return false;
                    }
                }

                // The CSCS card, face template and Mifare tokens are each optional and saved only
                // when their model was filled on an earlier page. Each one can still fail the
                // whole save.
                if (_userEnrolmentRepository.cardModel != null)
                {
                    if (!await enrolmentDBManager.SaveCSCSCardData(this._pageDialogService,userId))
                    {
                        await this._pageDialogService.DisplayAlertAsync("Alert", "An unexpected error occurred when trying to save CSCS data. Please try to enroll again, and if problem reoccurs contact Syrovex support.", "Ok");
                        LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at update cscs token for User:" +
                            _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                        return false;
                    }
                }

                if (_userEnrolmentRepository.FaceTemplatePhoto != null)
                {
                    if (!await enrolmentDBManager.InsertFaceTemplateToken(userId))
                    {
                        await this._pageDialogService.DisplayAlertAsync("Alert", "An unexpected error occurred when trying to save Face Template. Please try to enroll again, and if problem reoccurs contact Syrovex support.", "Ok");
                        LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at creation of Face Template token for User:" +
                            _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                        return false;
                    }
                }

                if (_userEnrolmentRepository.MifareCardModel != null)
                {
                    if (!await enrolmentDBManager.InsertMifareToken(userId))
                    {
                        await this._pageDialogService.DisplayAlertAsync("Alert", "An unexpected error occurred when trying to save Mifare card data. Please try to enroll again, and if problem reoccurs contact Syrovex support.", "Ok");
                        LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed at creation of Mifare card token for User:" +
                            _userEnrolmentRepository.FirstName + " " + _userEnrolmentRepository.LastName + ", Id:" + _userEnrolmentRepository.UserID);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                AppCenterLogging.LogCrash(e);
                await this._pageDialogService.DisplayAlertAsync("Alert",
                    "An unexpected error occurred when trying to save user details.\nPlease try to enrol again and if problem reoccurs contact Syrovex support."
                    , "Ok");
                LocalPropertiesStorage.WriteInLocalLog("New Enrolment failed SaveEnrolUserDataInDB->Exception : " + e.StackTrace);
                return false;
            }
            // Reached only when every required and optional step succeeded.
            return true;
        }

        /// <summary>
        /// Sends a mobile verification request only when all of these hold: the repository asks for
        /// it, a mobile number exists, the matched country supports verification and the user was
        /// saved. When the device is offline it is skipped silently; when credit is exhausted the
        /// user gets an alert instead. Failures show the server's error text, or its message if
        /// there is no error text.
        /// </summary>
        private async Task MobileVerificationClickedCommandEvent()
        {
            try
            {
                AppCenterLogging.LogEvent("PhotoCapturePage -> MobileVerificationClicked");
                if (_userEnrolmentRepository.IsSendMobileVerification &&
                    !string.IsNullOrEmpty(_userEnrolmentRepository.Mobile) &&
                    this.PickerSelectedItem != null && this.PickerSelectedItem.is_verification == true && userID > 0)
                {
                    if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                    {
                        if (this.IsClientCreditNotExceeded)
                        {
                            this.IsDataNotReady = true;
                            IsLoading = true;
                            var mobileVerificationRequestModel = new MobileVerificationRequestModel();
                            mobileVerificationRequestModel.country_code =  this.PickerSelectedItem.country_code_alpha2;
                            mobileVerificationRequestModel.mobile_number = _userEnrolmentRepository.Mobile;
                            // The client id is taken from the matched country record. Email
                            // verification takes it from local storage instead.
                            mobileVerificationRequestModel.client_id = this.PickerSelectedItem.client_id.ToString();
                            mobileVerificationRequestModel.user_guid = _userEnrolmentRepository.temp_user_guid;
                            mobileVerificationRequestModel.first_name = _userEnrolmentRepository.FirstName;
                            // Records the saved user's id in the repository before the request
                            // goes out.
                            _userEnrolmentRepository.UserID = userID;
                            var mobileResult = await restService.VerificationForMobile(mobileVerificationRequestModel);
                            this.IsDataNotReady = false;
                            IsLoading = false;
                            if (mobileResult != null)
                            {
                                // A successful response shows nothing. Only failures and a null
                                // response produce an alert.
                                if (!mobileResult.isSuccess)
                                {
                                    if (mobileResult.error != null)
                                    {
                                        await this._pageDialogService.DisplayAlertAsync("Alert",mobileResult.error, "Ok");
                                    }
                                    else
                                    {
                                        await this._pageDialogService.DisplayAlertAsync("Alert", mobileResult.message, "Ok");
                                    }
                                }
                            }
                            else
                            {
                                await this._pageDialogService.DisplayAlertAsync("Alert","An error occurred. Please try again.", "Ok");
                            }
                        }
                        else
                        {
                            await this._pageDialogService.DisplayAlertAsync("Alert", "There are no remaining credits on the account to verify the mobile number. Please contact your system administrator.", "Ok");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenterLogging.LogCrash(ex);
            }
        }

        /// <summary>
        /// Sends an email verification request when the repository asks for it, an email exists and
        /// the user was saved. It is skipped silently when offline, and exceptions are only logged.
        /// Response handling matches the mobile case: server error text first, then its message,
        /// and a generic alert for a null response.
        /// </summary>
        private async Task EmailVerificationClickedCommandEvent()
        {
            try
            {
                AppCenterLogging.LogEvent("PhotoCapturePage -> EmailVerificationClicked");
                if (_userEnrolmentRepository.IsSendEmailVerification && !string.IsNullOrEmpty(_userEnrolmentRepository.Email) && userID > 0)
                {
                    if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                    {
                        this.IsDataNotReady = true;
                        IsLoading = true;
                        var emailVerificationRequestModel = new EmailVerificationRequestModel();
                        emailVerificationRequestModel.email = _userEnrolmentRepository.Email;
                        emailVerificationRequestModel.client_id = LocalPropertiesStorage.GetClientId().ToString();
                        emailVerificationRequestModel.user_guid = _userEnrolmentRepository.temp_user_guid;
                        emailVerificationRequestModel.first_name = _userEnrolmentRepository.FirstName;
                        var emailResult = await restService.VerificationForEmail(emailVerificationRequestModel);
                        IsLoading = false;
                        this.IsDataNotReady = false;
                        _userEnrolmentRepository.UserID = userID;
                        if (emailResult != null)
                        {
                            if (!emailResult.isSuccess)
                            {
                                if (emailResult.error != null)
                                {
                                    await this._pageDialogService.DisplayAlertAsync("Alert", emailResult.error, "Ok");
                                }
                                else
                                {
                                    await this._pageDialogService.DisplayAlertAsync("Alert", emailResult.message, "Ok");
                                }
                            }
                        }
                        else
                        {
                            await this._pageDialogService.DisplayAlertAsync("Alert", "An error occurred. Please try again.", "Ok");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenterLogging.LogCrash(ex);
            }
        }

        /// <summary>
        /// Resets the flag to false, then sets it true only when usage does not exceed the total.
        /// For example, usage 100 with total 100 gives true, and usage 101 with total 100 gives
        /// false. A null record or an exception leaves it false.
        /// </summary>
        private async Task GetClientCreditLimits()
        {
            try
            {
                this.IsClientCreditNotExceeded = false;
                ClientsModel getClientData = await this._database.GetClientCreditLimits();
                if (getClientData != null)
                {
                    if (getClientData.credit_usage <= getClientData.total_credit)
                    {
                        this.IsClientCreditNotExceeded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenterLogging.LogCrash(ex);
            }
        }

        /// <summary>
        /// Steps the shared counter back only in enrol mode, mirroring the increment in the
        /// constructor, since edit mode does not show step numbers.
        /// </summary>
        public override void BackClicked()
        {
            AppCenterLogging.LogEvent("PhotoCapturePage -> BackClicked");
            if (!_userEnrolmentRepository.IsEditModeActive)

            {
                _userEnrolmentRepository.CurrentStep -= 1;
            }
            base.BackClicked();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Applies the mode's button and text setup, then preloads the photo. The card holder
        /// picture comes first, then the face template photo, then the stored profile photo.
        /// Preloading goes through the resizing setter but does not count as an update for
        /// edit-mode saving. Finally it subscribes to sync messages.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (_userEnrolmentRepository.IsEditModeActive)
                SetupUIForEdit();
            else
                SetupUiForEnrollemnt();
            if (_userEnrolmentRepository.cardModel != null)
            {
                ProfilePic = _userEnrolmentRepository.cardModel.HolderPicture;
            }
            else if (_userEnrolmentRepository.FaceTemplatePhoto != null)
            {
                ProfilePic = _userEnrolmentRepository.FaceTemplatePhoto;
            }
            else
            {
                ProfilePic = _userEnrolmentRepository.ProfilePhoto;
            }
            StartLoading(false);
            RegisterMessagingCenterForSync();
        }

        /// <summary>
        /// In edit mode no signature is needed, Finish reads "Save" and starts enabled, and the
        /// clear button is enabled so that it works as Back.
        /// </summary>
        private void SetupUIForEdit()
        {
            this.HeaderText = "Take profile photo";
            this.ButtonText = "Save";
            this.ClearSignatureOrBackText = "Back";
            this.IsNextButtonEnable = true;
            this.IsSignatureRequired = false;
            this.IsSignHereTextVisible = false;
            this.IsClearSignatureButtonEnable = true;
        }

        /// <summary>
        /// In enrol mode Finish and Clear start disabled. Completing a signature stroke or
        /// capturing a photo enables Finish.
        /// </summary>
        private void SetupUiForEnrollemnt()
        {
            this.HeaderText = "Take profile photo and sign";
            this.ButtonText = "Finish";
            this.ClearSignatureOrBackText = "Clear Signature";
            this.IsSignatureRequired = true;
            this.IsSignHereTextVisible = true;
            this.IsNextButtonEnable = false;
            this.IsClearSignatureButtonEnable = false;
        }

        /// <summary>
        /// Listens for "BackgroundSync" messages on the main thread. An in-progress status is
        /// ignored; any other status counts as the end of the sync and calls OnSyncStop.
        /// </summary>
        private void RegisterMessagingCenterForSync()
        {
            // Register Messaging center for sync status
            MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", message =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (message.syncStatus)
                    {
                        case SyncResultStatus.InProcess:
                            break;
                        default:
                            OnSyncStop();
                            return;
                    }
                });
            });
        }

        /// <summary>
        /// Hides the sync banner whenever a sync ends. If Finish was deferred, it asks whether to
        /// continue: "Yes" clears the flag and runs the save, while "Close" leaves the flag set, so
        /// the next sync-end message asks again.
        /// </summary>
        private async void OnSyncStop()
        {
            this.IsSyncMessageVisible = false;
            if (_isShowSyncStatus)
            {
                bool isContinue = await this._pageDialogService.DisplayAlertAsync("Sync Alert", "Sync process has completed. Do you want to continue enrol?", "Yes", "Close");
                if(isContinue)
                {
                    _isShowSyncStatus = false;
                    await UpdateNewEnrolUser();
                }
            }
        }
    }
}
