/*
 * Lists the device's sync history and shows whether a background sync is running. Two events
 * trigger a refresh: the page becoming active, and each "BackgroundSync" message. Both read the
 * running flag from LocalPropertiesStorage, set the button text and progress message, and reload
 * the log list through RefreshLogList. On tablets, the same rows are also split into two lists for
 * side-by-side display. Tapping a row opens SyncDescriptionPage with that row's log_id.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class SyncPageViewModel : CommonViewModel, ISyncStatusCallback
    {
        #region -------------- Private Data Member --------------

        // hardcoding because of the context
        private const string SYNC_BUTTON_NAME = "Sync Now";
        /// <summary>
        /// Button label while a sync is running; SYNC_BUTTON_NAME is restored when a message
        /// reports that the sync has finished.
        /// </summary>
        private const string SYNC_CANCEL_BUTTON_NAME = "Cancel Sync";

        /// <summary>
        /// Holds every row; SyncLogsListOne and SyncLogsListTwo hold the two parts of the same rows
        /// and are filled only on tablets.
        /// </summary>
        private ObservableCollection<DeviceSyncLogTable> _syncLogsList;
        private ObservableCollection<DeviceSyncLogTable> _syncLogsListOne;
        private ObservableCollection<DeviceSyncLogTable> _syncLogsListTwo;
        #endregion
        #region -------------- Public Properties --------------

        public ObservableCollection<DeviceSyncLogTable> SyncLogsList
        {
            get => _syncLogsList;
            set => SetProperty(ref _syncLogsList, value);
        }
        public ObservableCollection<DeviceSyncLogTable> SyncLogsListOne
        {
            get => _syncLogsListOne;
            set => SetProperty(ref _syncLogsListOne, value);
        }

        public ObservableCollection<DeviceSyncLogTable> SyncLogsListTwo
        {
            get => _syncLogsListTwo;
            set => SetProperty(ref _syncLogsListTwo, value);
        }
        #endregion


        #region -------------- Constructor for Injection --------------
        public SyncPageViewModel(ILocalLogsService localLogsService,INavigationService navigationService)
        {
            _localLogsServices = localLogsService;
            _navigationService = navigationService;
            // Uses the shared database instance rather than an injected one.
            _database = DatabaseManager.GetInstance();
            SyncLogItemTappedCommand = new Command<DeviceSyncLogTable>(OnSyncLogItemClicked);
            SyncLogsList = new ObservableCollection<DeviceSyncLogTable>();
            SyncLogsListOne = new ObservableCollection<DeviceSyncLogTable>();
            SyncLogsListTwo = new ObservableCollection<DeviceSyncLogTable>();
            // Subscribed once in the constructor, so sync status messages are handled even while
            // the page is not active.
            RegisterMessagingCenterForSync();
            // HandleIsActive runs on every change of IsActive but only does work when the page
            // becomes active.
            IsActiveChanged += HandleIsActive;
            
        }
        #endregion

        #region ----------------- public commands -----------------
        public Command<DeviceSyncLogTable> SyncLogItemTappedCommand { get; set; }

        #endregion


        private void HandleIsActive(object sender, EventArgs args)
        {

            if (IsActive)
            {
                // The loading indicator shown here is cleared by RefreshLogList on either of its
                // exit paths.
                StartLoading(true);
                IsSyncInProgress = LocalPropertiesStorage.GetIsSyncRunning();
                if (IsSyncInProgress)
                {
                    SyncButtonText = SYNC_CANCEL_BUTTON_NAME;
                    SyncProgressMessage = "Sync in Process...";
                }
                else
                {
                    
                     // The button text is left unchanged on this path.
                     SyncProgressMessage = "Last Sync at " + LocalPropertiesStorage.GetSavedLastSyncDateTime();
                }
                RefreshLogList();
            }
        }

        private async void RefreshLogList()
        {
            var list = await SyncLogsTableManager.GetInstance().GetAllRows();
            // Skips rebuilding when the row count and the first row's log_id are both unchanged.
            // For example, with 5 rows and log_id 42 first before and after, it only stops the
            // loading indicator. Any other case rebuilds all the bound collections.
            if (SyncLogsList!=null && SyncLogsList.Count == list.Count && SyncLogsList.Count>0)
            {
                if (SyncLogsList[0].log_id == list[0].log_id)
                {
                    StartLoading(false);
                    return;
                }
            }
            SyncLogsList = new ObservableCollection<DeviceSyncLogTable>(list);
            if (IsTablet)
            {
                // Splits the rows into two lists for the tablet layout.
                CommonUtil.DivideEqualList<DeviceSyncLogTable>(list,out var listOne, out var listTwo);
                SyncLogsListOne = new ObservableCollection<DeviceSyncLogTable>(listOne);
                SyncLogsListTwo = new ObservableCollection<DeviceSyncLogTable>(listTwo);
            }
            StartLoading(false);
        }

        private void OnSyncLogItemClicked(DeviceSyncLogTable deviceSyncLog)
        {
            // Passes log_id as the "Index" parameter that SyncDescriptionPageViewModel reads.
            _navigationService.NavigateAsync("SyncDescriptionPage?Index=" + deviceSyncLog.log_id);
        }

        private async void UpdateSyncList()
        {
            try
            {
                // Waits one second before reading the newest row.
                await Task.Delay(1000);
                var item =  await  SyncLogsTableManager.GetInstance().GetLastRow();

                if (item != null)
                {
                        if (SyncLogsList == null)
                        {
                            SyncLogsList = new ObservableCollection<DeviceSyncLogTable>();
                        }
                        // If the newest row is already at the top, it is replaced; otherwise it is
                        // added in front. This keeps the list newest first without duplicating the
                        // head.
                        if (SyncLogsList.Count > 0 && SyncLogsList[0].log_id == item.log_id)
                        {
                            SyncLogsList.RemoveAt(0);
                        }
                        SyncLogsList.Insert(0, item);
                }
                  
            }catch(NullReferenceException e)
            {
                LocalPropertiesStorage.WriteInLocalLog("UpdateSyncList->NullReferenceException : " + e.StackTrace);
            }
            catch (Exception e)
            {
                LocalPropertiesStorage.WriteInLocalLog("UpdateSyncList->Exception : " + e.StackTrace);
            }

        }

        private void RegisterMessagingCenterForSync()
        {
            // Handling moves to the main thread because it changes bound properties.
            MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", message =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsSyncInProgress = LocalPropertiesStorage.GetIsSyncRunning();
                    if (IsSyncInProgress)
                    {
                        SyncButtonText = SYNC_CANCEL_BUTTON_NAME;
                    }
                    else
                    {
                        SyncButtonText = SYNC_BUTTON_NAME;
                        SyncProgressMessage = "Last Sync at " + LocalPropertiesStorage.GetSavedLastSyncDateTime();
                    }
                    // Queued as a separate main-thread step, so the log reload runs after the
                    // status properties have been updated.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RefreshLogList();
                    });
                });
            });
        }
    }
}
