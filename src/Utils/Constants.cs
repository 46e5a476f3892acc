namespace Syrovex.Utils
{
    /// <summary>
    /// App-wide values: keys, defaults, messages and the two flags shared between pages.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Key for the PIN encryption the server shares.
        /// </summary>
        public const string SECRET_KEY = "SyrovexPinKey2026";
        public const string APP_SECRET = "syrovex-kiosk-2026";

        public const int MILLISECOND_PER_MINUTE = 60000;

        public const string SYNC_SERVICE_BUSY = "Sync service is busy. Please try again later.";

        /// <summary>
        /// Indexed by fingerprint token number minus 21: right hand thumb to little, then left.
        /// </summary>
        public static readonly string[] TOTAL_FINGER_LIST =
        {
            "Right thumb", "Right index", "Right middle", "Right ring", "Right little",
            "Left thumb", "Left index", "Left middle", "Left ring", "Left little"
        };

        /// <summary>
        /// Set when a sign in/out starts on the face recognition page from home; the camera step
        /// then goes back to that page instead of forward.
        /// </summary>
        public static bool IsFaceTemplateHomePage { get; set; }

        public static bool SCHEDULER_TRIGGERED_SYNC { get; set; }

        /// <summary>
        /// Values the device settings start from until the synced config says otherwise.
        /// </summary>
        public static class DeviceSettingDefaultValues
        {
            public const int CAMERA_COUNTDOWN_TIMER = 3;
            public const int FACE_RECOGNITION_DELAY = 10;
            public const bool COUNTDOWN_ENROLLMENT = false;
            public const bool COUNTDOWN_SIGNINOUT = false;
            public const bool IS_CSCS_ONLINE_SYNC_ENABLED = true;
            public const bool SHOULD_DRAW_CSCS_CARD = false;
            public const bool AUTO_SYNC_AFTER_SIGNINOUT = false;
        }

        /// <summary>
        /// Keys of the values kept in Preferences.
        /// </summary>
        public static class SharedPreferences
        {
            public const string SERVER_VERSION_ID = "ServerVersionId";
            public const string DOWNLOAD_PATH = "DownloadPath";
            public const string SYNC_SCHEDULE_MINUTES = "SyncScheduleMinutes";
            public const string SYNC_SCHEDULE_ATTEMPT_DATETIME = "SyncScheduleAttemptDateTime";
            public const string SYNC_COUNT_OUTSTANDING = "SyncCountOutstanding";
            public const string IS_ATTEMPTING_SYNC = "IsAttemptingSync";
        }

        public static class NavigationParameterNames
        {
            /// <summary>
            /// The value of the "NavigationType" parameter each navigation carries.
            /// </summary>
            public enum NavigationTypes
            {
                ToPage,
                Back,
                BackToRoot
            }
        }
    }
}
