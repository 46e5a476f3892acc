/*
 * Drives the sync button and the phone home-page banner ("nagbar") from one sync attempt at a
 * time. A sync starts either by auto-request or from the button command, which routes on the
 * button's current text. SyncData creates a DatabaseSyncHelper with this object as its callback
 * receiver, and the progress, completion and error callbacks then update the bound properties.
 * Flags persisted in LocalPropertiesStorage (sync running, sync being attempted, outstanding
 * record count) are shared with other screens and decide what the banner shows. The banner logic
 * only runs on phones with auto-sync after sign in/out enabled and an app type of Worker or Both.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Passes itself to DatabaseSyncHelper as ISyncStatusCallback, so the Sync*Callback methods
    /// below are what end a sync in this view model.
    /// </summary>
    public class CommonSyncViewModel : LegacyBaseViewModel, ISyncStatusCallback
    {
        /// <summary>
        /// The button text is also the button's state: SyncButtonClicked compares SyncButtonText
        /// with these constants to choose between cancelling and starting, so changing a caption
        /// changes the routing.
        /// </summary>
        private  const string SYNC_BUTTON_NAME = "Sync Now";
        private const string SYNC_CANCEL_BUTTON_NAME = "Cancel Sync";

        /// <summary>
        /// Format template whose {0} is filled with the outstanding count in UpdateHomePageNagBar,
        /// e.g. a count of 3 gives "You have 3 time record(s) awaiting to be sent. Please sync
        /// now."
        /// </summary>
        private const string SYNC_HOME_BUTTON_NAME = "You have {0} time record(s) awaiting to be sent. Please sync now.";
        
        private DatabaseSyncHelper databaseSyncService;

        public DelegateCommand OnSyncButtonClicked { get; set; }

        /// <summary>
        /// Click guard: SyncButtonClicked clears it and ignores clicks while it is false; SyncData,
        /// OnCancelButtonClicked, SyncCompletedCallback and the nagbar error timer set it back to
        /// true.
        /// </summary>
        protected bool isSyncButtonEnable = true;

        private string _syncButtonText = SYNC_BUTTON_NAME;
        public string SyncButtonText
        {
            get
            {
                return _syncButtonText;
            }
            set
            {
                SetProperty(ref _syncButtonText, value);
            }
        }
        
        /// <summary>
        /// Holds the raw template, with its placeholder unfilled, until UpdateHomePageNagBar
        /// formats it.
        /// </summary>
        private string _syncHomeButtonText = SYNC_HOME_BUTTON_NAME;
        
        private bool _syncInProgress = false;
        public bool IsSyncInProgress
        {
            get
            {
                return _syncInProgress;
            }
            set
            {
                SetProperty(ref _syncInProgress, value);
            }
        }

        private string _syncProgressMessage = "";
        public string SyncProgressMessage
        {
            get
            {
                return _syncProgressMessage;
            }
            set
            {
                SetProperty(ref _syncProgressMessage, value);
            }
        }
        private bool _syncRequired = false;
        public bool ShowSyncRequired
        {
            get { return _syncRequired; }
            set => SetProperty(ref _syncRequired, value);
        }

        private Thickness _gridMargin;

        public Thickness GridMargin
        {
            get { return _gridMargin; }
            set => SetProperty(ref _gridMargin, value);
        }

        private string _warningImage;

        public string WarningImage
        {
            get { return _warningImage; }
            set => SetProperty(ref _warningImage, value);
        }

        public string SyncHomeButtonText
        {
            get
            {
                return _syncHomeButtonText;
            }
            set
            {
                SetProperty(ref _syncHomeButtonText, value);
            }
        }

        public CommonSyncViewModel() : base()
        {
            OnSyncButtonClicked = new DelegateCommand(SyncButtonClicked);
        }

        /// <summary>
        /// Does nothing unless the phone, auto-sync and Worker/Both app type checks pass. The
        /// outstanding count is raised before the sync is tried, e.g. 2 becomes 3, so a failed
        /// attempt still leaves the record counted for the banner.
        /// </summary>
        protected async Task SyncDataForMobile()
        {
            if (Device.Idiom == TargetIdiom.Phone && Utils.AppSettingsRepository.GetInstance().AutoSyncAfterSignInOut &&
            (Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Worker || Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Both))
            {
                ShowSyncRequired = true;
                int currentCount = LocalPropertiesStorage.GetSyncCountOutstanding();
                LocalPropertiesStorage.SaveSyncCountoutStanding(currentCount + 1);
                await SyncData("Auto sync request");
                return;
            }
        }

        public async Task SyncData(string syncType)
        {
            // Seeded from the persisted running flag rather than from this instance, so a sync
            // started from another screen also blocks this one.
            IsSyncInProgress = LocalPropertiesStorage.GetIsSyncRunning();

            // Set before the start attempt so UpdateHomePageNagBar shows the in-progress text
            // meanwhile; ShowHomePageNagbarError and OnCancelButtonClicked clear it again.
            LocalPropertiesStorage.SaveIsAttemptingSync(true);

            if (!IsSyncInProgress)
            {
                // A fresh helper is made for each attempt; its second argument is this view model,
                // which receives the progress, completion and error callbacks.
                databaseSyncService = new DatabaseSyncHelper(null, this);
                SyncProgressMessage = "Starting sync...";
                Logging.LogEvent("CommonSyncViewModel -> SyncData(Sync Type: " + syncType + ")");

                SyncStartState syncStartState =
                    await databaseSyncService.StartSyncAfterGetCredential(syncType);

                // Re-enabled whatever the start result, so the user can retry after a refusal or
                // cancel a started sync.
                isSyncButtonEnable = true;
                // Each refusal state writes its own message and then flashes it on the banner; any
                // other state, including ones not listed, is treated as a started sync and turns
                // the button into the cancel button.
                switch (syncStartState)
                {
                    case SyncStartState.AlreadyRunning:
                        SyncProgressMessage = "Sync is already running";
                        ShowHomePageNagbarError();
                        break;

                    case SyncStartState.NoInternet:
                        SyncProgressMessage = "No Internet";
                        ShowHomePageNagbarError();
                        break;

                    case SyncStartState.ExecutingCmd:
                        SyncProgressMessage = "Wait for remote command to finish...";
                        ShowHomePageNagbarError();
                        break;

                    case SyncStartState.BatteryLow:
                        SyncProgressMessage = "Battery is less than 10%. Please charge the device.";
                        ShowHomePageNagbarError();
                        break;

                    case SyncStartState.InvalidCredential:
                        SyncProgressMessage = Constants.SYNC_SERVICE_BUSY;
                        ShowHomePageNagbarError();
                        break;
                    default:
                        SyncProgressMessage = "Sync in Process...";
                        IsSyncInProgress = true;
                        SyncButtonText = SYNC_CANCEL_BUTTON_NAME;
                        SyncHomeButtonText = "Data sync in progress... please wait.";
                        break;
                }
                return;
            }
            else
            {
                // Only the message changes on this path; the attempting flag set above stays true
                // and no banner flash is shown.
                isSyncButtonEnable = true;
                SyncProgressMessage = "Sync is already running";
            }
        }

        /// <summary>
        /// Rebuilds the banner from the persisted flags: while a sync is being attempted it shows
        /// the in-progress text, otherwise it shows the formatted count and is visible only when
        /// the count is above 0.
        /// </summary>
        public void UpdateHomePageNagBar()
        {
            if (Device.Idiom == TargetIdiom.Phone && Utils.AppSettingsRepository.GetInstance().AutoSyncAfterSignInOut &&
                            (Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Worker || Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Both))
            {
                bool isAlreadyAttempting = LocalPropertiesStorage.GetIsAttemptingSync();

                // Clears the warning icon that ShowHomePageNagbarError sets during its flash.
                WarningImage = string.Empty;
                if (isAlreadyAttempting)
                {
                    ShowSyncRequired = true;
                    SyncHomeButtonText = "Data sync in progress... please wait.";
                }
                else
                {
                    int count = LocalPropertiesStorage.GetSyncCountOutstanding();
                    SyncHomeButtonText = string.Format(SYNC_HOME_BUTTON_NAME, count);
                    ShowSyncRequired = LocalPropertiesStorage.GetSyncCountOutstanding() > 0 ? true : false;
                }
                // Adds a 30-unit top margin while the banner is visible, e.g. a count of 0 hides
                // the banner and gives a zero margin.
                GridMargin = ShowSyncRequired ? new Thickness(0, 30, 0, 0) : new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Flashes SyncProgressMessage on the banner and then restores the normal banner; an empty
        /// message means no flash. The attempting flag is cleared first so the restore shows the
        /// count instead of the in-progress text.
        /// </summary>
        public void ShowHomePageNagbarError()
        {
            if (Device.Idiom == TargetIdiom.Phone && Utils.AppSettingsRepository.GetInstance().AutoSyncAfterSignInOut &&
                            (Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Worker || Utils.AppSettingsRepository.GetInstance().IsSingleUserMode == (int)AppType.Both))
            {
                if (!string.IsNullOrEmpty(SyncProgressMessage))
                {
                    int waitTime = 2;
                    int expiredTime = 0;
                    LocalPropertiesStorage.SaveIsAttemptingSync(false);
                    // Tick trace: at 1 s expiredTime goes 0 to 1 and the message and icon are
                    // shown, at 2 s it goes 1 to 2, and at 3 s it equals waitTime, so the banner
                    // is rebuilt and the timer stops.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (expiredTime == waitTime)
                        {
                            UpdateHomePageNagBar();
                            isSyncButtonEnable = true;
                            return false; //false if we want a singleshot timer
                        }
                        else
                        {
                            expiredTime++;
                            SyncHomeButtonText = SyncProgressMessage;
                            WarningImage = "warning_icon.png";
                            return true;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// async void because a DelegateCommand runs it; the guard flag is cleared before the await
        /// so a double tap cannot start two syncs.
        /// </summary>
        protected async void SyncButtonClicked()
        {
            if (!isSyncButtonEnable)
            {
                return;
            }
            isSyncButtonEnable = false;
            
                if (SyncButtonText.Equals(SYNC_CANCEL_BUTTON_NAME))
                {
                    this.OnCancelButtonClicked();
                }
                else if (SyncButtonText.Equals(SYNC_BUTTON_NAME) || SyncButtonText.Equals(SYNC_HOME_BUTTON_NAME))
                {
                    await SyncData("Manual sync request");
                }
        }

        /// <summary>
        /// Asks the helper to cancel through a static call, so it does not depend on this
        /// instance's databaseSyncService. The button text goes back to "Sync Now" only in the
        /// completion or error callbacks.
        /// </summary>
        public void OnCancelButtonClicked()
        {
            DatabaseSyncHelper.AttemptSyncCancel();
            isSyncButtonEnable = true;
            LocalPropertiesStorage.SaveIsAttemptingSync(false);
            UpdateHomePageNagBar();
        }

        // ***** Sync progress implementations Methods *****

        public void SyncProgressCallback(string progressString, float progress, bool isProgress)
        {
            // Only the text is used; the numeric progress and the isProgress flag are ignored.
            SyncProgressMessage = progressString;
        }

        public void SyncCompletedCallback()
        {           
            // Runs on the main thread and waits 2 s before resetting, so the last progress message
            // stays readable before the completion text replaces it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(2000);
                IsSyncInProgress = false;
                isSyncButtonEnable = true;
                SyncButtonText = SYNC_BUTTON_NAME;
                SyncProgressMessage = "Sync completed at " + LocalPropertiesStorage.GetSavedLastSyncDateTime();
                // After the reset, the stored Amazon credentials are read from the database and
                // copied into local storage; when none are stored, local storage is left as it
                // was.
                AmazonCredentials amazonCredentials = await DatabaseManager.GetInstance().GetAmazonCredentials();
                if (amazonCredentials != null)
                {
                    LocalPropertiesStorage.SaveAmazonAccessKey(amazonCredentials.AccessKey);
                    LocalPropertiesStorage.SaveAmazonSecretKey(amazonCredentials.SecretKey);
                }
            });
        }

        /// <summary>
        /// Resets the running state and button first, then the switch replaces the generic "Sync
        /// Failed" text with a status-specific message; timestamps use day/month/two-digit-year
        /// with 24-hour time.
        /// </summary>
        public void SyncErrorCallback(SyncResultStatus syncResultState)
        {
            IsSyncInProgress = false;
            SyncProgressMessage = "Sync Failed";
            SyncButtonText = SYNC_BUTTON_NAME;

            switch (syncResultState)
            { 
                case SyncResultStatus.StopOnError:
                    {
                        SyncProgressMessage = "Sync Failed at "+AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
                    }
                    break;
                case SyncResultStatus.StopOnCancel:
                    {
                        SyncProgressMessage = "Sync Cancelled at " + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
                    }
                    break;
                case SyncResultStatus.StopOnAuthenticationError:
                    {
                        SyncProgressMessage = "Authentication Error";
                    }
                    break;
                case SyncResultStatus.StopOnAlreadyRunning:
                    {
                        SyncProgressMessage = "Sync is already running";
                    }
                    break;
                default:
                    {
                        SyncProgressMessage = "Sync Failed at " + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
                    }
                    break;
            }
        }
    }
}
