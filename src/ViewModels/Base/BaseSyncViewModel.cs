/*
 * Adds sync state and a home-screen sync banner to the navigation view-model base. SyncData starts
 * a DatabaseSyncHelper with this view-model as its status callback and maps the returned start
 * state to a progress message. It then either switches the button to cancel mode or flashes the
 * message on the banner through ShowHomePageNagbarError. The helper reports back through
 * SyncProgressCallback, SyncCompletedCallback or SyncErrorCallback, which reset the button text
 * and the progress flag. The isSyncButtonEnable field and flags kept in LocalPropertiesStorage
 * (sync running, attempting sync, outstanding count) coordinate these steps.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.ViewModels.Base
{
    public abstract class BaseSyncViewModel : BaseNavigationViewModel, ISyncStatusCallback
    {
        /// <summary>
        /// Used only after a completed sync, to copy stored Amazon credentials into local storage.
        /// </summary>
        readonly DatabaseManager _database;
        string _syncProgressMessage = string.Empty;
        string _syncButtonText = SYNC_BUTTON_NAME;
        string _syncHomeButtonText = SYNC_HOME_BUTTON_NAME;
        bool _syncInProgress;
        bool _syncRequired;
        Thickness _gridMargin;
        string _warningImage;

        // sync buttons settings
        const string SYNC_BUTTON_NAME = "Sync Now";
        const string SYNC_CANCEL_BUTTON_NAME = "Cancel Sync";
        /// <summary>
        /// Format string with a {0} slot for the outstanding record count, filled in by
        /// UpdateHomePageNagBar.
        /// </summary>
        const string SYNC_HOME_BUTTON_NAME = "You have {0} time record(s) awaiting to be sent. Please sync now.";

        #region Sync Button
        public bool IsSyncInProgress
        {
            get => _syncInProgress;
            set => SetProperty(ref _syncInProgress, value);
        }

        public string SyncProgressMessage
        {
            get => _syncProgressMessage;
            set => SetProperty(ref _syncProgressMessage, value);
        }

        public string SyncButtonText
        {
            get => _syncButtonText;
            set => SetProperty(ref _syncButtonText, value);
        }
        #endregion

        #region Sync banner on home

        public bool ShowSyncRequired
        {
            get => _syncRequired;
            set => SetProperty(ref _syncRequired, value);
        }

        public Thickness GridMargin
        {
            get => _gridMargin;
            set => SetProperty(ref _gridMargin, value);
        }

        public string WarningImage
        {
            get => _warningImage;
            set => SetProperty(ref _warningImage, value);
        }

        public string SyncHomeButtonText
        {
            get => _syncHomeButtonText;
            set => SetProperty(ref _syncHomeButtonText, value);
        }
        #endregion

        public DelegateCommand OnSyncButtonClicked { get; set; }

        /// <summary>
        /// Guards against repeated taps. SyncButtonClicked clears it, and SyncData, the banner
        /// timer, OnCancelButtonClicked and SyncCompletedCallback set it back to true.
        /// </summary>
        protected bool isSyncButtonEnable = true;

        protected BaseSyncViewModel(
            INavigationService navigationService,
            DatabaseManager databaseManager,
            ILocalLogsService localLogsService = null,
            IPageDialogService pageDialogService = null,
            IDynamicAlertService dynamicAlert = null,
            IAppSettingsService appSettingsService = null,
            int keyboardHeightOffSet = 0) : base(navigationService, localLogsService, pageDialogService, dynamicAlert, appSettingsService, keyboardHeightOffSet)
        {
            _database = databaseManager;
            OnSyncButtonClicked = new DelegateCommand(SyncButtonClicked);
        }

        /// <summary>
        /// Auto sync after clock/back 
        /// </summary>
        /// <returns></returns>
        protected async Task SyncDataForMobile()
        {
            // Only phones in Worker or Both mode with auto-sync after sign in/out turned on take
            // part; the same test gates UpdateHomePageNagBar and ShowHomePageNagbarError.
            if (Device.Idiom == TargetIdiom.Phone
                && AppSettingsService.AutoSyncAfterSignInOut
                && (AppSettingsService.IsSingleUserMode == (int)AppType.Worker ||
                    AppSettingsService.IsSingleUserMode == (int)AppType.Both))
            {
                ShowSyncRequired = true; //always show sync icon and hope
                // Raises the stored outstanding count by one before syncing (2 becomes 3), so the
                // banner shows the extra record if the sync then fails to start.
                int currentCount = LocalPropertiesStorage.GetSyncCountOutstanding();
                LocalPropertiesStorage.SaveSyncCountoutStanding(currentCount + 1);
                await SyncData("Auto sync request");// start syncing even syn count is 0
            }
        }


        /// <summary>
        /// Start syncing with service provider, start the sync process automatically or from setting view 
        /// </summary>
        /// <param name="syncType">Specify sync type like "Automatic/Manual" </param>
        /// <returns></returns>
        public async Task SyncData(string syncType)
        {
            // The stored running flag, not this instance's field, decides whether a new sync
            // starts. The attempting flag is set first so that UpdateHomePageNagBar shows the
            // in-progress text in the meantime.
            IsSyncInProgress = LocalPropertiesStorage.GetIsSyncRunning();
            LocalPropertiesStorage.SaveIsAttemptingSync(true);
            if (!IsSyncInProgress)
            {
                // Hands this view-model to the helper as the ISyncStatusCallback that receives
                // progress, completion and error reports.
                var databaseSyncService = new DatabaseSyncHelper(null, this);
                SyncProgressMessage = "Starting sync...";

                Logging.LogEvent($"BaseSyncViewModel -> SyncData -> StartSyncAfterGetCredentials({syncType})");
                SyncStartState syncStartState = await databaseSyncService.StartSyncAfterGetCredential(syncType);

                // Re-enabled for every start state. On success the button now reads Cancel Sync,
                // so the next tap cancels instead of starting again.
                isSyncButtonEnable = true;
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
                    // Any other start state counts as started: the button switches to cancel mode
                    // until SyncCompletedCallback or SyncErrorCallback resets it.
                    default:
                        SyncProgressMessage = "Sync in Process...";
                        IsSyncInProgress = true;
                        SyncButtonText = SYNC_CANCEL_BUTTON_NAME;
                        SyncHomeButtonText = "Data sync in progress... please wait.";
                        break;
                }
            }
            else
            {
                isSyncButtonEnable = true;
                SyncProgressMessage = "Sync is already running";
            }
        }

        public void UpdateHomePageNagBar()
        {
            if (Device.Idiom == TargetIdiom.Phone
                && AppSettingsService.AutoSyncAfterSignInOut
                && (AppSettingsService.IsSingleUserMode == (int)AppType.Worker ||
                    AppSettingsService.IsSingleUserMode == (int)AppType.Both))
            {
                // While a sync attempt is flagged, the banner is forced visible with the
                // in-progress text. Otherwise it shows the outstanding count and hides when that
                // count is 0.
                bool isAttemptingSync = LocalPropertiesStorage.GetIsAttemptingSync();
                WarningImage = string.Empty;
                if (isAttemptingSync)
                {
                    ShowSyncRequired = true;
                    SyncHomeButtonText = "Data sync in progress... please wait.";
                }
                else
                {
                    int count = LocalPropertiesStorage.GetSyncCountOutstanding();
                    SyncHomeButtonText = string.Format(SYNC_HOME_BUTTON_NAME, count);
                    ShowSyncRequired = LocalPropertiesStorage.GetSyncCountOutstanding() > 0;
                }

                // Pushes the content down 30 units to make room for the banner while it is
                // visible.
                GridMargin = ShowSyncRequired ? new Thickness(0, 30, 0, 0) : new Thickness(0, 0, 0, 0);
            }
        }

        public void ShowHomePageNagbarError()
        {
            if (IsPhone
                && AppSettingsService.AutoSyncAfterSignInOut
                && (AppSettingsService.IsSingleUserMode == (int)AppType.Worker ||
                    AppSettingsService.IsSingleUserMode == (int)AppType.Both)
                && !string.IsNullOrEmpty(SyncProgressMessage))
            {
                // The timer ticks every second. The first two ticks show SyncProgressMessage with
                // a warning icon; the third (expiredTime has reached 2) restores the normal
                // banner, re-enables the button and stops the timer by returning false.
                int waitTime = 2; // in seconds
                int expiredTime = 0;
                // Cleared before the timer starts, so the restore on the third tick shows the
                // outstanding count rather than the in-progress text.
                LocalPropertiesStorage.SaveIsAttemptingSync(false);
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (expiredTime == waitTime)
                    {
                        UpdateHomePageNagBar();
                        isSyncButtonEnable = true;
                        return false;
                    }
                    else
                    {
                        expiredTime += 1;
                        SyncHomeButtonText = SyncProgressMessage;
                        WarningImage = "warning_icon.png";
                        return true;
                    }
                });
            }
        }

        protected async void SyncButtonClicked()
        {
            if (isSyncButtonEnable)
            {
                isSyncButtonEnable = false;
                // The button's text doubles as its mode: Cancel Sync cancels, and Sync Now starts
                // a manual sync.
                if (SyncButtonText.Equals(SYNC_CANCEL_BUTTON_NAME))
                {
                    OnCancelButtonClicked();
                }
                else if (SyncButtonText.Equals(SYNC_BUTTON_NAME) || SyncButtonText.Equals(SYNC_HOME_BUTTON_NAME))
                {
                    await SyncData("Manual sync request");
                }
            }
        }

        /// <summary>
        /// Cancel sync button
        /// </summary>
        public void OnCancelButtonClicked()
        {
            // Only requests cancellation; the button text and the progress flag are reset later by
            // the sync callbacks, not here.
            DatabaseSyncHelper.AttemptSyncCancel();
            isSyncButtonEnable = true;
            LocalPropertiesStorage.SaveIsAttemptingSync(false);
            UpdateHomePageNagBar();
        }

        /// <summary>
        /// Callback to reflect the sync progress on the UI
        /// </summary>
        /// <param name="progressString">Sync status</param>
        /// <param name="progress">Syncing progress</param>
        /// <param name="isProgress">Stop if no data</param>
        public void SyncProgressCallback(string progressString, float progress, bool isProgress)
        {
            // Only the text is used; progress and isProgress are ignored.
            SyncProgressMessage = progressString;
        }

        public void SyncCompletedCallback()
        {
            // Runs on the UI thread and waits 2 seconds before resetting, so the last progress
            // text stays visible briefly before the completion time replaces it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(2000);

                IsSyncInProgress = false;
                isSyncButtonEnable = true;
                SyncButtonText = SYNC_BUTTON_NAME;
                SyncProgressMessage = "Sync completed at " + LocalPropertiesStorage.GetSavedLastSyncDateTime();
                
                //update amazon credentials if have in database
                AmazonCredentials amazonCredentials = await _database.GetAmazonCredentials();
                // Null means no credentials are stored, and the saved keys are left as they were.
                if (amazonCredentials != null)
                {
                    LocalPropertiesStorage.SaveAmazonAccessKey(amazonCredentials.AccessKey);
                    LocalPropertiesStorage.SaveAmazonSecretKey(amazonCredentials.SecretKey);
                }
                
            });
        }

        /// <summary>
        /// Note: To get the latest details about sync error occurred
        /// </summary>
        public void SyncErrorCallback(SyncResultStatus syncResultState)
        {
            // Resets the button and the progress flag for every status before choosing the
            // message; statuses not listed get the same timestamped failure text as StopOnError.
            IsSyncInProgress = false;
            SyncProgressMessage = "Sync Failed";
            SyncButtonText = SYNC_BUTTON_NAME;
            switch (syncResultState)
            {
                case SyncResultStatus.StopOnError:
                    SyncProgressMessage = "Sync Failed at " + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");                    
                    break;
                case SyncResultStatus.StopOnCancel:
                    SyncProgressMessage = "Sync Cancelled at " + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
                    break;
                case SyncResultStatus.StopOnAuthenticationError:
                    SyncProgressMessage = "Authentication Error";
                    break;
                case SyncResultStatus.StopOnAlreadyRunning:
                    SyncProgressMessage = "Sync is already running";
                    break;
                default:
                    SyncProgressMessage = "Sync Failed at " + AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
                    break;
            }
        }
    }
}
