/*
 * Holds the device's runtime settings in one process-wide instance reached through GetInstance, so
 * every screen reads and writes the same values. SetDefault fills most configurable settings with
 * fallback values, several chosen by device idiom; until it runs, properties without initialisers
 * hold 0, false or null. CurrentFlowProcess drives the computed header properties: each read of
 * the gradient colours, icon or title switches on it, and the colours come from the application's
 * resource dictionary. Clear drops the shared instance so the next GetInstance call starts from a
 * fresh object.
 */
using Syrovex.Helper;
using Syrovex.Models;
using System;
using Xamarin.Forms;

namespace Syrovex.Utils
{
    /// <summary>
    /// A private constructor plus a static accessor make this a lazily created singleton; nothing
    /// here loads stored values, so callers must populate it after the first GetInstance, for
    /// example through SetDefault.
    /// </summary>
    public class AppSettingsRepository
    {
        private static AppSettingsRepository _appSettingsRepository;

        /// <summary>
        /// The first call creates the instance, and later calls return that same object until Clear
        /// resets the static field; the new instance is not passed through SetDefault.
        /// </summary>
        public static AppSettingsRepository GetInstance()
        {
            if (_appSettingsRepository == null)
            {
                _appSettingsRepository = new AppSettingsRepository();
            }
            return _appSettingsRepository;
        }

        public bool IsMifareNfcScanAvaliable { get; set; } = false;

        // This flag helps to know whether CountDownDialog is currently being displayed to the user.
        public bool CountDownInProgress { get; set; } = false;

        // True of counter on IDPM page is counting down when capturing for enrollment
        // Meant to be based on countdown false if there is no timer counting down
        public bool CountdownEnabledForEnrolment { get; set; } = false;

        public bool IsVerify { get; set; } = false;

        // True of counter on IDPM page is counting down when capturing for sign in or sign out
        // Meant to be based on countdown false if there is no timer counting down
        public bool CountdownEnabledForSignInOut { get; set; } = false;

        /// <summary>
        /// This property starts true through its initialiser. When SetDefault runs, it is
        /// overwritten from Constants.DeviceSettingDefaultValues, along with the two countdown
        /// flags and the CSCS drawing and auto-sync flags.
        /// </summary>
        public bool IsCSCSOnlineSyncEnabled { get; set; } = true;
        public bool ShouldDrawCSCSCard { get; set; } = false;

        public bool AutoSyncAfterSignInOut { get; set; } = false;

        public bool IsNFCPage { get; set; } = false;

        private AppSettingsRepository()
        {
        }

        public int NumberOfFaceDetection { get; set; }
        public int PhotoCapture { get; set; }
        public int Preview { get; set; }
        /// <summary>
        /// This is an integer mode code rather than a flag: SetDefault stores 0 or 1, and
        /// SignInTokenTypeNameId treats 1 and 2 as one case.
        /// </summary>
        public int IsSingleUserMode { get; set; }
        public bool IsConfirmPPEDaily { get; set; }
        public int SyncFreq { get; set; }
        public string PushKitToken { get; set; }
        public bool IsGpsRequired { get; set; }
        public int CaptureWBS { get; set; }
        public int CaptureWBSType { get; set; }

        public int MaximumStoredFingerprints { get; set; }
        public bool LocationOnlyFingerprints { get; set; }
        public bool RebuildFingerPrintSensor { get; set; }
        public int FingerprintSensorSensitivity { get; set; }

        public int ManualSignin { get; set; }

        public int OperativeDetails { get; set; }

        public bool ShouldConfirmHealthAndSafety { get; set; }
        public bool ShouldConfirmPPE { get; set; }

        public bool AdminPinLocked { get; set; }
        public int CSCSSettings { get; set; }
        public int AdminAutoUnlockDelay { get; set; }
        public bool ShowSigninOperatives { get; set; }
        public int MultiProjectSignIn { get; set; }

        public int Orientation { get; set; }

        public int UserEnrolment { get; set; }
        public bool FailedIdLogging { get; set; }
        public bool AdminPIN4FailedIdLog { get; set; }
        public bool AllowUserEdit { get; set; }

        public int CheckQualifications { get; set; }
        public bool ShowVehicleReg { get; set; }
        public bool ResizeProfileImage { get; set; }
        public bool ResizeTimelogImage { get; set; }
        public int ResizeProfileImageWidthHeight { get; set; }
        public int ResizeTimelogImageWidthHeight { get; set; }
        public int ResizeProfileImageQuality { get; set; }
        public int ResizeTimelogImageQuality { get; set; }
        public int ReszieImageMaxThreshold { get; set; }
        public bool IsFacialRecognition { get; set; }

        public string VerificationAPI { get; set; }
        public string VerificationKey { get; set; }

        public int CheckQualificationsNonArchived { get; set; }

        public bool CheckQualificationsIncludingArchived { get; set; }

        public bool IsAllowPendingOliUser { get; set; }
        public bool PINHomeScreenButtonEnabled { get; set; }

        //Note: LocalConfig(config.xml) properties
        public bool IsOnlineSync { get; set; }
        public int SyncCountOutstanding { get; set; }
        public bool IsSignInOut { get; set; }
        public bool IsAttemptingSync { get; set; }
        public LocationDetailsModel LocationDetails { get; set; }
        public int DeviceID { get; set; }
        public double CurrLongitude { get; set; }
        public double CurrLatitude { get; set; }
        public bool IsRebuildRunning { get; set; }

        //Note: FingerPrint Info properties
        public string FPMaxUsers { get; set; }
        public string FPCurrentUsers { get; set; }

        public bool IsAdminAccessForViewMoreDetailSigninList { get; set; }
        public bool IsMCDIR { get; set; }

        //Utility variable
        public int SignInTokenTypeNameId
        {
            // This value is recomputed on every read, so the phone default of 1 gives 43 and the 0
            // chosen for a tablet flagged IsIdemiaDevice gives 41.
            get
            {
                if (IsSingleUserMode == 1 || IsSingleUserMode == 2)
                    return 43; // Settings(102).Users_Multi(42).TokenType(43).Photo(44). 
                else
                    return 41;
            }
        }

        public int MaximumWorkingHours { get; set; }
        /// <summary>
        /// Selects the branch the four header getters below take; none of them caches, so a change
        /// shows up on their next read.
        /// </summary>
        public TypeOfFlow CurrentFlowProcess { get; set; }

        public Color StartGradientColor { get { return GetStartColor(); } }

        public Color EndGradientColor { get { return GetEndColor(); } }

        public string HeaderIcon { get { return GetHeaderIcon(); } }

        public string HeaderTitle { get { return GetHeaderTitle(); } }
        public int SyncTimerTimeout { get; set; }

        /// <summary>
        /// The internal setter limits assignment to this assembly; SetDefault loads the value from
        /// Constants.DeviceSettingDefaultValues.
        /// </summary>
        public int FaceRecognitionDelay { get; internal set; }

        /// <summary>
        /// Only the static singleton field is nulled, so this object and any references callers
        /// still hold keep their values. The next GetInstance returns a new instance whose
        /// non-initialised settings are back at 0, false or null.
        /// </summary>
        public void Clear()
        {
            if (_appSettingsRepository != null)
            {
                _appSettingsRepository = null;
            }
        }

        /// <summary>
        /// Overwrites the configurable settings with fallback values, replacing anything loaded
        /// earlier. It leaves the LocalConfig and fingerprint info groups, CurrentFlowProcess,
        /// VerificationAPI, VerificationKey and flags such as IsVerify and IsNFCPage untouched.
        /// </summary>
        public void SetDefault()
        {
            NumberOfFaceDetection = 15;
            PhotoCapture = 1;
            Preview = 0;
            // The result is 0 only on a tablet where DeviceInfoHelper reports IsIdemiaDevice, and
            // 1 on any phone or other tablet; the helper is queried only when the idiom is Tablet.
            IsSingleUserMode = Device.Idiom.Equals(TargetIdiom.Tablet) && DeviceInfoHelper.GetInstance.IsIdemiaDevice ? 0 : 1;
            IsConfirmPPEDaily = false;
            SyncFreq = 30;
            PushKitToken = "";
            IsGpsRequired = true;
            // Only the Phone idiom gets 6; tablets and every other idiom get 0.
            ManualSignin = Device.Idiom == TargetIdiom.Phone ? 6 : 0; //manual signin/out - 6; manual signin only - 0; 
            CaptureWBS = 0;
            OperativeDetails = 0;

            MaximumStoredFingerprints = 5000;
            RebuildFingerPrintSensor = false;
            LocationOnlyFingerprints = false;
            FingerprintSensorSensitivity = 5;

            ShouldConfirmHealthAndSafety = false;
            ShouldConfirmPPE = false;
            ShowSigninOperatives = true;
            AdminPinLocked = false;
            CSCSSettings = 0; //0 - Visual, 1 - NFC
            AdminAutoUnlockDelay = 60;
            Orientation = 0;
            // Phone gets 0 and every other idiom gets 1.
            UserEnrolment = Device.Idiom == TargetIdiom.Phone ? 0 : 1;
            CaptureWBSType = 0;
            MultiProjectSignIn = 0;
            FailedIdLogging = true;
            AdminPIN4FailedIdLog = true;
            AllowUserEdit = true;
            CheckQualifications = 0;
            MaximumWorkingHours = 14;
            ShowVehicleReg = true;

            ResizeProfileImage = true;
            ResizeTimelogImage = true;
            ResizeProfileImageWidthHeight = 320;
            ResizeTimelogImageWidthHeight = 320;
            ResizeProfileImageQuality = 50;
            ResizeTimelogImageQuality = 50;
            ReszieImageMaxThreshold = 15000;
            IsFacialRecognition = false;

            CheckQualificationsNonArchived = 0;
            CheckQualificationsIncludingArchived = false;

            IsAllowPendingOliUser = false;

            PINHomeScreenButtonEnabled = true;

            // Ten times Constants.MILLISECOND_PER_MINUTE, a ten-minute span in that constant's
            // unit.
            SyncTimerTimeout = Constants.MILLISECOND_PER_MINUTE*10;
            // These six values come from Constants.DeviceSettingDefaultValues, so the initialisers
            // on the matching properties only matter before SetDefault runs.
            FaceRecognitionDelay = Constants.DeviceSettingDefaultValues.FACE_RECOGNITION_DELAY;
            CountdownEnabledForEnrolment = Constants.DeviceSettingDefaultValues.COUNTDOWN_ENROLLMENT;
            CountdownEnabledForSignInOut = Constants.DeviceSettingDefaultValues.COUNTDOWN_SIGNINOUT;
            IsCSCSOnlineSyncEnabled = Constants.DeviceSettingDefaultValues.IS_CSCS_ONLINE_SYNC_ENABLED;
            ShouldDrawCSCSCard = Constants.DeviceSettingDefaultValues.SHOULD_DRAW_CSCS_CARD;
            AutoSyncAfterSignInOut = Constants.DeviceSettingDefaultValues.AUTO_SYNC_AFTER_SIGNINOUT;

        }

        /// <summary>
        /// Each key is looked up in Application.Current.Resources and cast to Color, so it must be
        /// present and hold a Color or the getter fails. Evacuation, Settings and OnSite share the
        /// OnSite colour, face recognition and Mifare share the facial-biometric colour, and any
        /// unlisted flow falls back to the fingerprint colour.
        /// </summary>
        private Color GetStartColor()
        {
            switch (CurrentFlowProcess)
            {
                case TypeOfFlow.FingerprintSignInOut: return (Color)Application.Current.Resources["FingerprintStartColor"];
                case TypeOfFlow.CSCSSignInOut: return (Color)Application.Current.Resources["CSCSCardStartColor"];
                case TypeOfFlow.ManualPinSignInOut: return (Color)Application.Current.Resources["ManualPinStartColor"];
                case TypeOfFlow.ManualSignIn: return (Color)Application.Current.Resources["ManualSignInStartColor"];
                case TypeOfFlow.ManualSignOut: return (Color)Application.Current.Resources["ManualSignOutStartColor"];
                case TypeOfFlow.Enrol: return (Color)Application.Current.Resources["EnrolStartColor"];
                case TypeOfFlow.VerifyCSCS: return (Color)Application.Current.Resources["VerifyCSCSStartColor"];
                case TypeOfFlow.Evacuation:
                case TypeOfFlow.Settings:
                case TypeOfFlow.OnSite: return (Color)Application.Current.Resources["OnSiteStartColor"];
                case TypeOfFlow.FaceRecognitionSignInOut:
                case TypeOfFlow.MifareClassicSignInOut:
                    return (Color)Application.Current.Resources["FacialBiometricStartColor"];
                default: return (Color)Application.Current.Resources["FingerprintStartColor"];
            }
        }

        /// <summary>
        /// Uses the same grouping and fallback as GetStartColor with the End keys; keep the two
        /// switches in step when adding a flow, or a gradient will mix colours from different
        /// flows.
        /// </summary>
        private Color GetEndColor()
        {
            switch (CurrentFlowProcess)
            {
                case TypeOfFlow.FingerprintSignInOut: return (Color)Application.Current.Resources["FingerprintEndColor"];
                case TypeOfFlow.CSCSSignInOut: return (Color)Application.Current.Resources["CSCSCardEndColor"];
                case TypeOfFlow.ManualPinSignInOut: return (Color)Application.Current.Resources["ManualPinEndColor"];
                case TypeOfFlow.ManualSignIn: return (Color)Application.Current.Resources["ManualSignInEndColor"];
                case TypeOfFlow.ManualSignOut: return (Color)Application.Current.Resources["ManualSignOutEndColor"];
                case TypeOfFlow.Enrol: return (Color)Application.Current.Resources["EnrolEndColor"];
                case TypeOfFlow.VerifyCSCS: return (Color)Application.Current.Resources["VerifyCSCSEndColor"];
                case TypeOfFlow.FaceRecognitionSignInOut:
                case TypeOfFlow.MifareClassicSignInOut:
                    return (Color)Application.Current.Resources["FacialBiometricEndColor"];
                case TypeOfFlow.Evacuation:
                case TypeOfFlow.Settings:
                case TypeOfFlow.OnSite:
                    return (Color)Application.Current.Resources["OnSiteEndColor"];
                default: return (Color)Application.Current.Resources["FingerprintEndColor"];
            }

        }

        /// <summary>
        /// Evacuation and OnSite share one icon, face recognition and Mifare share another, and any
        /// unlisted flow gets an empty file name.
        /// </summary>
        private string GetHeaderIcon()
        {
            switch (CurrentFlowProcess)
            {
                case TypeOfFlow.FingerprintSignInOut: return "fingerprint_icon.png";
                case TypeOfFlow.CSCSSignInOut: return "card_icon.png";
                case TypeOfFlow.ManualPinSignInOut: return "manual_icon.png";
                case TypeOfFlow.ManualSignIn: return "sign_in_icon.png";
                case TypeOfFlow.ManualSignOut: return "sign_out_icon.png";
                case TypeOfFlow.FaceRecognitionSignInOut: return "face_recognition.png";
                case TypeOfFlow.MifareClassicSignInOut: return "face_recognition.png";
                case TypeOfFlow.Enrol: return "enrol.png";
                case TypeOfFlow.Settings: return "settings_icon.png";
                case TypeOfFlow.VerifyCSCS: return "verify_icon.png";
                case TypeOfFlow.Evacuation:
                case TypeOfFlow.OnSite: return "on_site_white.png";
                default: return "";
            }
        }

        /// <summary>
        /// Each listed flow has its own title; unlisted values return an empty string, as in
        /// GetHeaderIcon.
        /// </summary>
        private string GetHeaderTitle()
        {
            switch (CurrentFlowProcess)
            {
                case TypeOfFlow.FingerprintSignInOut: return "Fingerprint";
                case TypeOfFlow.CSCSSignInOut: return "CSCS Card";
                case TypeOfFlow.ManualPinSignInOut: return "Pin Number";
                case TypeOfFlow.FaceRecognitionSignInOut: return "Facial Recognition";
                case TypeOfFlow.MifareClassicSignInOut: return "Mifare Card";
                case TypeOfFlow.ManualSignIn: return "Sign In";
                case TypeOfFlow.ManualSignOut: return "Sign Out";
                case TypeOfFlow.Enrol: return "Enrol";
                case TypeOfFlow.Evacuation: return "Evacuation/Toolbox";
                case TypeOfFlow.Settings: return "Settings";
                case TypeOfFlow.VerifyCSCS: return "Verify";
                case TypeOfFlow.OnSite: return "On Site";
                default: return "";

            }
        }
    }
}
