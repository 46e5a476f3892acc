/*
 * Shows the full text of one stored sync log. Initialize reads the "Index" navigation parameter
 * into _selectedId. OnNavigatedTo then loads that row from SyncLogsTableManager and fills Logs,
 * the navigation title and the loading flag.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Services;
using Prism.Navigation;

namespace Syrovex.ViewModels
{
    public class SyncDescriptionPageViewModel : LegacyBaseViewModel,IInitialize
    {
        #region -------------- Private Data Member --------------
        private string _logs;
        /// <summary>
        /// Row id of the log to show; it stays 0 when the parameter is missing or is not a number.
        /// </summary>
        private int _selectedId = 0;
        private bool _isLoading = true;
        private DeviceSyncLogTable _syncLog;
        #endregion

        #region -------------- Public Properties --------------
        public string Logs
        {
            get => _logs;
            set => SetProperty(ref _logs, value);
        }
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public DeviceSyncLogTable SyncLog
        {
            get =>_syncLog;
            set => SetProperty(ref _syncLog, value);
        }
        #endregion
       

        #region -------------- Constructor for Injection --------------
        public SyncDescriptionPageViewModel(
            ILocalLogsService localLogsService,
            INavigationService navigationService)
        {
            Initialize(navigationService,null);
            _localLogsServices = localLogsService;
            _navigationService = navigationService;
        }
        #endregion
      
        #region >---------------- Common Footer Area Starts - Cancel Click Handler ---------------------
        public override void CancelClicked()
        {
            _navigationService.GoBackToRootAsync(); 

        }

        #endregion > Common Footer Area Finished   Cancel Click Handler ---------------------

        #region ----------------Prism Life Cycle ---------------------------------------------


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
          
            // Looks up the row by the id set in Initialize; the title then shows that log's stop
            // time.
            SyncLog= await SyncLogsTableManager.GetInstance().FindRow(_selectedId);
            Logs = SyncLog.sync_log;
            NavTitle = "Sync Log " + SyncLog.sync_stop_time;
            // Cleared only after the row has loaded and the bound fields are set.
            IsLoading = false;

        }

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                // The value is the log_id sent by the sync list page. Any exception while reading
                // it is swallowed, leaving _selectedId at its current value.
                var page = parameters["Index"].ToString();
                if (page!=null)
                {
                    // TryParse sets _selectedId to 0 when the text is not a whole number.
                    int.TryParse(page, out _selectedId);
                }
            }
            catch (System.NullReferenceException)
            {
            }
            catch (System.Exception)
            {
            }
        }

        #endregion
    }
}
