/*
 * Lets the user pick one of three server types (Live, Dev, Staging) and, once confirmed, hands the
 * choice to ResetDatabaseHelper.ClearDataAndRestartApp. OnNavigatedTo reads the current server
 * type, shows it as selected and subscribes to "BackgroundSync" messages. Each tap updates the
 * shared selection state. Done compares the new choice with the starting one, asks for
 * confirmation and stops if a sync is running. If the device has unsynced changes, it can start a
 * sync first and wait for its completion message before switching. The private flag
 * _isShowSyncStatus decides whether those sync messages lead to a "continue?" prompt.
 */
using System;
using Xamarin.Forms.Internals;
using Syrovex.Utils;
using Syrovex.Helper;
using Syrovex.Network;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Syrovex.Messages;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Page logic for switching the server; the selection flags, font attributes and images are
    /// bindable properties that ChangeSelectedItem keeps consistent with each other.
    /// </summary>
    public class ChangeServerPageViewModel : LegacyBaseViewModel
    {
        /// <summary>
        /// Captured once in OnNavigatedTo and compared with newSelectedServerType in
        /// DoneButtonClicked to tell whether the user changed anything.
        /// </summary>
        ServerType oldSelectedServerType;
        /// <summary>
        /// Set by every ChangeSelectedItem call, including the one in OnNavigatedTo, so it equals
        /// oldSelectedServerType until the user taps a different row.
        /// </summary>
        ServerType newSelectedServerType;
        /// <summary>
        /// The filled image marks the selected row and the outline image marks the rest.
        /// </summary>
        const string OUTLINE_IMAGE = "circle_green_outline.png";
        const string FILLED_IMAGE = "circle_green_filled.png";
        /// <summary>
        /// When true, a CompletedOnSuccess or StopOnError sync message asks whether to go on with
        /// the server change; when false, those messages are ignored.
        /// </summary>
        bool _isShowSyncStatus = false;

        #region Properties

        /// <summary>
        /// Bold for the selected server row and None for the others, set together in
        /// ChangeSelectedItem.
        /// </summary>
        Xamarin.Forms.FontAttributes _liveFontAttributes;
        public Xamarin.Forms.FontAttributes LiveFontAttributes
        {
            get { return _liveFontAttributes; }
            set { SetProperty(ref _liveFontAttributes, value); }
        }

        Xamarin.Forms.FontAttributes _devFontAttributes;
        public Xamarin.Forms.FontAttributes DevFontAttributes
        {
            get { return _devFontAttributes; }
            set { SetProperty(ref _devFontAttributes, value); }
        }

        Xamarin.Forms.FontAttributes _stagingFontAttributes;
        public Xamarin.Forms.FontAttributes StagingFontAttributes
        {
            get { return _stagingFontAttributes; }
            set { SetProperty(ref _stagingFontAttributes, value); }
        }

        string _liveImage = OUTLINE_IMAGE;
        public string LiveImage
        {
            get { return _liveImage; }
            set { SetProperty(ref _liveImage, value); }
        }

        string _devImage = OUTLINE_IMAGE;
        public string DevImage
        {
            get { return _devImage; }
            set { SetProperty(ref _devImage, value); }
        }

        string _stagingImage = OUTLINE_IMAGE;
        public string StagingImage
        {
            get { return _stagingImage; }
            set { SetProperty(ref _stagingImage, value); }
        }

        /// <summary>
        /// For a recognised server type exactly one of the three selection flags is true; the
        /// default branch sets all three to false.
        /// </summary>
        bool _isStagingSelected = false;
        public bool IsStagingSelected
        {
            get { return _isStagingSelected; }
            set { SetProperty(ref _isStagingSelected, value); }
        }

        bool _isLiveSelected= false;
        public bool IsLiveSelected
        {
            get { return _isLiveSelected; }
            set { SetProperty(ref _isLiveSelected, value); }
        }

        bool _isDevSelected= false;
        public bool IsDevSelected
        {
            get { return _isDevSelected; }
            set { SetProperty(ref _isDevSelected, value); }
        }

        /// <summary>
        /// Turned on before a switch or a sync check and turned off again only on the NoInternet
        /// and InvalidCredential paths.
        /// </summary>
        bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Receives the tapped row's server name as a string; DoneButtonCommand starts the
        /// confirm-and-switch flow.
        /// </summary>
        public DelegateCommand<string> ItemTappedCommand { get; set; }
        public DelegateCommand DoneButtonCommand { get; set; }

        #endregion

        public ChangeServerPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService):
            base()
        {
            Initialize(navigationService, pageDialogService);
            NavTitle = "Change Database";
            ItemTappedCommand = new DelegateCommand<string>(SelectedItemClicked);
            DoneButtonCommand = new DelegateCommand(DoneButtonClicked);
        }

        /// <summary>
        /// Turns the tapped name into a ServerType through WebServerSettings; a result that matches
        /// none of the three known cases falls into the default branch, which shows nothing as
        /// selected.
        /// </summary>
        private void SelectedItemClicked(string item)
        {
            ChangeSelectedItem(WebServerSettings.getServerTypeByServerName(item));
        }

        #region Change Server Methods

        /// <summary>
        /// Every branch assigns all nine visual properties, so the previous selection is always
        /// fully cleared. For example, tapping Dev while Live is shown sets IsLiveSelected false,
        /// IsDevSelected true, DevFontAttributes Bold and DevImage to the filled image.
        /// </summary>
        void ChangeSelectedItem(ServerType serverType)
        {
            newSelectedServerType = serverType;
            switch (serverType)
            {
                case ServerType.Live:
                    IsLiveSelected = true;
                    IsDevSelected = false;
                    IsStagingSelected = false;
                    LiveFontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    DevFontAttributes = Xamarin.Forms.FontAttributes.None;
                    StagingFontAttributes = Xamarin.Forms.FontAttributes.None;
                    LiveImage = FILLED_IMAGE;
                    DevImage = OUTLINE_IMAGE;
                    StagingImage = OUTLINE_IMAGE;
                    break;
                case ServerType.Dev:
                    IsLiveSelected = false;
                    IsDevSelected = true;
                    IsStagingSelected = false;
                    LiveFontAttributes = Xamarin.Forms.FontAttributes.None;
                    DevFontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    StagingFontAttributes = Xamarin.Forms.FontAttributes.None;
                    LiveImage = OUTLINE_IMAGE;
                    DevImage = FILLED_IMAGE;
                    StagingImage = OUTLINE_IMAGE;
                    break;
                case ServerType.Staging:
                    IsLiveSelected = false;
                    IsDevSelected = false;
                    IsStagingSelected = true;
                    LiveFontAttributes = Xamarin.Forms.FontAttributes.None;
                    DevFontAttributes = Xamarin.Forms.FontAttributes.None;
                    StagingFontAttributes = Xamarin.Forms.FontAttributes.Bold;
                    LiveImage = OUTLINE_IMAGE;
                    DevImage = OUTLINE_IMAGE;
                    StagingImage = FILLED_IMAGE;
                    break;
                default:
                    IsLiveSelected = false;
                    IsDevSelected = false;
                    IsStagingSelected = false;
                    LiveFontAttributes = Xamarin.Forms.FontAttributes.None;
                    DevFontAttributes = Xamarin.Forms.FontAttributes.None;
                    StagingFontAttributes = Xamarin.Forms.FontAttributes.None;
                    LiveImage = OUTLINE_IMAGE;
                    DevImage = OUTLINE_IMAGE;
                    StagingImage = OUTLINE_IMAGE;
                    break;
            }
        }


        #endregion

        /// <summary>
        /// Runs as async void from the command, so its awaited alerts let the UI keep running.
        /// </summary>
        async void DoneButtonClicked()
        {
            // If the page opened on Staging and the user taps Staging again or taps nothing, the
            // page just returns to the root with no prompt.
            if(oldSelectedServerType == newSelectedServerType)
            {
                CancleClicked();
            }
            else
            {
                var isOperationConfirmed = await _pageDialogService.DisplayAlertAsync("Alert", "Do you want to change webserver to '"+ newSelectedServerType.ToString()+ "'?", "Yes", "No");
                if (isOperationConfirmed)
                {
                    // Only checked after the user says Yes. Setting _isShowSyncStatus here means
                    // the running sync's completion message will bring up the "continue for server
                    // change" prompt instead of switching now.
                    if(LocalPropertiesStorage.GetIsSyncRunning())
                    {
                        _isShowSyncStatus = true;
                        await _pageDialogService.DisplayAlertAsync("Alert", "Background sync in process. Please wait...", "Ok");
                        return;
                    }
                    CheckForDBChanges();
                }
            }
        }

        /// <summary>
        /// Shows the loading state and passes the chosen type to ResetDatabaseHelper; what happens
        /// to local data and the app from there is up to that helper.
        /// </summary>
        void changeServer()
        {
            IsLoading = true;
            ResetDatabaseHelper resetDatabaseHelper = new ResetDatabaseHelper();
            resetDatabaseHelper.ClearDataAndRestartApp(newSelectedServerType, true);
        }

        /// <summary>
        /// Called only after confirmation with no sync running. If there are no pending local
        /// changes it switches at once; otherwise it asks whether to sync first.
        /// </summary>
        async void CheckForDBChanges()
        {
            IsLoading = true;
            bool isDBHasChanges = LocalPropertiesStorage.GetIsDBHasChanges();
            if (isDBHasChanges)
            {
                bool shouldStart = await _pageDialogService.DisplayAlertAsync("Alert", "Device has changes to sync. Do you want to sync before switching server?", "Yes", "No");
                if (shouldStart)
                {
                    // A one-off helper built with two null arguments, used only to start a manual
                    // sync.
                    DatabaseSyncHelper databaseSyncService = new DatabaseSyncHelper(null, null);
                    var syncStartState = await databaseSyncService.StartSync("Manual sync request");
                    // Set before the result is examined, so AlreadyRunning, and any state the
                    // switch does not list, leave the flag on and loading shown while the page
                    // waits for a BackgroundSync message to finish the flow.
                    _isShowSyncStatus = true;
                    switch (syncStartState)
                    {
                        case SyncStartState.AlreadyRunning:
                            await _pageDialogService.DisplayAlertAsync("Alert", "Please wait. Sync is already running.", "Ok");
                            break;
                        // The two failure cases clear the flag and the loading state, leaving the
                        // user on the page to try again.
                        case SyncStartState.NoInternet:
                            await _pageDialogService.DisplayAlertAsync("Alert", "No Internet", "Ok");
                            _isShowSyncStatus = false;
                            IsLoading = false;
                            break;
                        case SyncStartState.InvalidCredential:
                            await _pageDialogService.DisplayAlertAsync("Alert", Constants.SYNC_SERVICE_BUSY, "Ok");
                            _isShowSyncStatus = false;
                            IsLoading = false;
                            break;
                    }
                }
                else
                {
                    // The user declined to sync, so the server is switched without uploading the
                    // pending changes.
                    changeServer();
                }
            }
            else
            {
                changeServer();
            }
        }

        /// <summary>
        /// Returns to the root page without awaiting the navigation task.
        /// </summary>
        void CancleClicked()
        {
            _navigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// The handler runs on the main thread through Device.BeginInvokeOnMainThread, because it
        /// shows alerts and may change bindable state through changeServer.
        /// </summary>
        void RegisterMessagingCenterForSync()
        {
            MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", (message) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                        switch (message.syncStatus)
                        {
                            case SyncResultStatus.CompletedOnSuccess:
                            if (_isShowSyncStatus)
                            {
                                var shouldStart = await _pageDialogService.DisplayAlertAsync("Alert", "Background sync completed. Do you want to continue for server change", "Yes", "No");
                                if (shouldStart)
                                {
                                    changeServer();
                                }
                                else
                                {
                                    CancleClicked();
                                }
                                // Cleared after the success prompt so later sync messages no
                                // longer ask about a server change.
                                _isShowSyncStatus = false;
                            }
                                break;
                            case SyncResultStatus.StopOnError:
                            if (_isShowSyncStatus)
                            {
                                var shouldStart = await _pageDialogService.DisplayAlertAsync("Alert", "Error in background sync. Do you want to continue for server change", "Yes", "No");
                                if (shouldStart)
                                {
                                    changeServer();
                                }
                                else
                                {
                                    CancleClicked();
                                }
                            }
                                break;
                            // A sync still in progress needs no action; the page waits for a final
                            // status.
                            case SyncResultStatus.InProcess:
                                break;
                        }
                });
            });
        }

        /// <summary>
        /// Pairs with the subscription made in OnNavigatedTo, so the page stops reacting to sync
        /// messages once it is left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            MessagingCenter.Unsubscribe<SyncStatusMessage>(this, "BackgroundSync");
        }

        /// <summary>
        /// The order matters: the current type is read first, then applied, which also makes
        /// newSelectedServerType equal to it, and only then is the sync subscription made.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            oldSelectedServerType = WebServerSettings.GetServerType();
            ChangeSelectedItem(oldSelectedServerType);
            RegisterMessagingCenterForSync();
        }

    }
}
