/*
 * Decides at startup whether the app can open its main page from local data or must first download
 * its database. It drives the screens through ISyncProcessCallback messages, progress and page
 * changes. CheckForSync branches on connectivity: online it gets sync parameters and either
 * validates the local device record or starts a fresh sync, while offline it can only use data
 * already stored. A sync runs in DatabaseSyncHelper, which reports back through the three
 * ISyncStatusCallback methods, and completion leads to ValidateSyncData, which checks the synced
 * device against the sync username before going home. _syncParamsResponse and _deviceModel are
 * shared across these steps, and many steps are async void, so callers cannot await them.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Helper
{
    public class FirstSyncHelper : ISyncStatusCallback
    {
        private DatabaseManager _database;
        /// <summary>
        /// Holds the latest parameters, from the sync auth request or from the caller.
        /// ValidateSyncData compares its sync_un with the synced device id, so it must be set
        /// before a sync completes.
        /// </summary>
        private SyncParamsResponse _syncParamsResponse;

        private readonly string _uniqueDeviceId;
        private readonly ISyncProcessCallback _syncProcessCallback;
        private readonly ILocalLogsService _localLogsService;
        private readonly IRestService restService;

        /// <summary>
        /// Written only by ValidateSyncData; the other methods use _deviceModel.
        /// </summary>
        private DeviceModel deviceModel;

        public FirstSyncHelper(string uniqueDeviceId, ILocalLogsService localLogsService, ISyncProcessCallback syncProcessCallback)
        {
            _database = DatabaseManager.GetInstance();
            _uniqueDeviceId = uniqueDeviceId;
            _syncProcessCallback = syncProcessCallback;
            _localLogsService = localLogsService;
            restService = new RestService();
        }

        /// <summary>
        /// paramsResponse lets a caller pass parameters it already fetched; otherwise they are
        /// requested here. A null result later routes the user to device registration.
        /// </summary>
        public async void CheckForSync(SyncParamsResponse paramsResponse = null)
        {
            _syncProcessCallback.ShowMessage("Initialising application... please wait.");
            if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
            {
                if (paramsResponse == null)
                {
                    Logging.LogEvent("FirstSyncHelper -> CheckForSync -> GetSyncAuthApi");
                    _syncParamsResponse = await restService.GetSyncAuthApi("1");
                }
                else
                {
                    _syncParamsResponse = paramsResponse;
                }

                CheckDeviceInLocal();
            }
            else
            {
                // Offline, any local data for this device is validated; without it, the
                // no-internet error page is shown.
                bool isLocalData = await _database.IsDataAvailableInDB(_uniqueDeviceId);
                if (isLocalData)
                {
                    ValidateLocalData();
                }
                else
                {
                    string url = "ErrorMessagePage?tag=NoInternet";
                    _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                }
            }
        }
        /// <summary>
        /// Local data for this device means it has synced before, so validation is enough;
        /// otherwise the server route is taken.
        /// </summary>
        private async void CheckDeviceInLocal()
        {
            bool isLocalData = await _database.IsDataAvailableInDB(_uniqueDeviceId);
            if (isLocalData)
            {
                ValidateLocalData();
            }
            else
            {
                CheckDeviceOnServer();
            }
        }

        /// <summary>
        /// A null parameter response sends the user to device registration instead of syncing.
        /// </summary>
        private void CheckDeviceOnServer()
        {
            if (_syncParamsResponse != null)
            {
                StartFreshSync();
            }
            else
            {
                _syncProcessCallback.MoveToNextPage("DeviceRegistrationPage", "DeviceRegistrationPage");
            }
        }

        /// <summary>
        /// Writes the app version and build to the device row, for example "2.3.0" and "45" give
        /// "2.3.0(45)", along with the OS version and hardware model, then deletes old local logs.
        /// Only a reported app-version change marks the database as changed. Exceptions are logged,
        /// so GoToHome still goes on.
        /// </summary>
        private async Task UpdateDeviceStateToDatabase()
        {
            try
            {
                string appVs = DeviceInfoHelper.GetInstance.AppVersionNo + "(" + DeviceInfoHelper.GetInstance.AppBuildNo + ")";
                bool hasUpdated = await _database.UpdateAppVersionInDevice(appVs, _deviceModel);

                var osVs = DeviceInfoHelper.GetInstance.DeviceSystemVersion;
                var hardware = DeviceInfoHelper.GetInstance.DeviceModel;
                await _database.UpdateOSInDevice(osVs, hardware, _deviceModel);

                _localLogsService.DeleteOldLogs();
                if (hasUpdated)
                {
                    LocalPropertiesStorage.SaveIsDBHasChanges(true);
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /// <summary>
        /// The device row and the repository are refreshed before the main page opens, so that page
        /// sees the current device state.
        /// </summary>
        private async void GoToHome()
        {
            await UpdateDeviceStateToDatabase();
            await CommonUtil.UpdateRepository(_deviceModel);

            _syncProcessCallback.MoveToNextPage("MainPage", "");
        }

        /// <summary>
        /// All four sync values are required; if any is empty, the invalid-parameter error page is
        /// shown before a sync is attempted.
        /// </summary>
        private void StartFreshSync()
        {
            if (_syncParamsResponse != null)
            {
                if (string.IsNullOrEmpty(_syncParamsResponse.sync_dbfile)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_pw)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_ws)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_un))
                {
                    string url = "ErrorMessagePage?tag=InvalidSyncParam";
                    _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                }
                else
                {
                    bool isConnected = DeviceInfoHelper.GetInstance.IsDeviceConnected;
                    if (isConnected)
                    {
                        _syncProcessCallback.ShowMessage("First time application initialisation in progress... please wait.");
                        SyncParams syncParams = new SyncParams
                        {
                            DBFile = _syncParamsResponse.sync_dbfile,
                            Password = _syncParamsResponse.sync_pw,
                            URL = _syncParamsResponse.sync_ws,
                            User = _syncParamsResponse.sync_un
                        };
                        StartDBSync(syncParams);
                    }
                }
            }
            else
            {
                string url = "ErrorMessagePage?tag=NoInternet";
                _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
            }
        }

        /// <summary>
        /// The device record GoToHome uses, set from local data in ValidateLocalData or from synced
        /// data in ValidateSyncData.
        /// </summary>
        private DeviceModel _deviceModel = null;
        /// <summary>
        /// An empty software version, or one containing "1.1." (such as "1.1.7", but also
        /// "11.1.0"), forces an upgrade sync. Otherwise an active device goes home and an inactive
        /// one syncs again.
        /// </summary>
        private async void ValidateLocalData()
        {
            DeviceModel deviceModel = await DatabaseManager.GetInstance().GetDeviceModel();
            if(deviceModel != null)
            {
                _deviceModel = deviceModel;
                if(string.IsNullOrEmpty(deviceModel.software_version) || deviceModel.software_version.Contains("1.1.")) 
                {
                    LocalPropertiesStorage.WriteInLocalLog("Starting sync when find app version update.");
                    _syncProcessCallback.ShowMessage("Upgrading application in progress... please wait.");
                    await StartDBSync();
                }
                else if (_deviceModel.is_active)
                {
                    GoToHome();
                }
                else
                {
                    await StartDBSync();
                }
            }
        }

        /// <summary>
        /// Without parameters it fetches new ones, showing an error page for a null response or any
        /// empty value. StartSync's result only chooses the message shown; after a sync starts,
        /// navigation comes from the callbacks.
        /// </summary>
        private async Task StartDBSync(SyncParams syncParams = null)
        {
            if(syncParams == null)
            {
                Logging.LogEvent("FirstSyncHelper -> StartDBSync -> GetSyncAuthApi");
                _syncParamsResponse = await restService.GetSyncAuthApi("1");

                if (_syncParamsResponse != null)
                {
                    if (string.IsNullOrEmpty(_syncParamsResponse.sync_dbfile)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_pw)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_ws)
                    || string.IsNullOrEmpty(_syncParamsResponse.sync_un))
                    {
                        string url = "ErrorMessagePage?tag=InvalidSyncParam";
                        _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                        return;
                    }
                    syncParams = new SyncParams
                    {
                        DBFile = _syncParamsResponse.sync_dbfile,
                        Password = _syncParamsResponse.sync_pw,
                        URL = _syncParamsResponse.sync_ws,
                        User = _syncParamsResponse.sync_un
                    };
                }
                else
                {
                    string url = "ErrorMessagePage?tag=NoInternet";
                    _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                    return;
                }
            }
            // Passing this registers the helper for the completed, error and progress callbacks.
            DatabaseSyncHelper databaseSyncService = new DatabaseSyncHelper(syncParams, this);
            SyncStartState syncStartState = await databaseSyncService.StartSync("Manual sync request");
            switch (syncStartState)
            {
                case SyncStartState.AlreadyRunning:
                    _syncProcessCallback.ShowMessage("Please wait. Sync is already running.");
                    break;
                case SyncStartState.NoInternet:
                    _syncProcessCallback.ShowMessage("No Internet");
                    break;
                case SyncStartState.BatteryLow:
                    _syncProcessCallback.ShowMessage("Battery is less than 10%. Please charge the device.");
                    break;
                case SyncStartState.InvalidCredential:
                    _syncProcessCallback.ShowMessage("Please try again later. Sync Failed");
                    break;
                // Any other state means the sync started: app settings are reset to defaults and
                // the sync timer timeout is set to 30 minutes, in milliseconds.
                default:
                    AppSettingsRepository.GetInstance().SetDefault();
                    AppSettingsRepository.GetInstance().SyncTimerTimeout = Constants.MILLISECOND_PER_MINUTE * 30;
                    _syncProcessCallback.ShowMessage("Data sync in progress... please wait.");
                    break;
            }
        }

        /// <summary>
        /// Waits one second after completion before validating the synced data.
        /// </summary>
        public async void SyncCompletedCallback()
        {
            await Task.Delay(1000);
            ValidateSyncData();
        }

        /// <summary>
        /// An authentication error maps to the authenticationFailed tag; StopOnError and every
        /// other status map to SyncFail.
        /// </summary>
        public void SyncErrorCallback(SyncResultStatus syncResultState)
        {
            string url = "ErrorMessagePage?tag=";
            switch (syncResultState)
            {
                case SyncResultStatus.StopOnError:
                    url += "SyncFail";
                    break;
                case SyncResultStatus.StopOnAuthenticationError:
                    url += "authenticationFailed";
                    break;
                default:
                    url += "SyncFail";
                    break;
            }
            _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
        }

        public void SyncProgressCallback(string progressString, float progress, bool isProgress)
        {
            _syncProcessCallback.ShowMessage(progressString);
            _syncProcessCallback.ShowProgress(progress, isProgress);
        }

        private async void ValidateSyncData()
        {
            try
            {
                _syncProcessCallback.ShowMessage("Initialising application... please wait.");
                // On iOS, the database manager instance is cleared before the device row is read.
                if(Device.RuntimePlatform == "iOS")
                {
                    DatabaseManager.GetInstance().ClearInstanceForIOS();
                }

                deviceModel = await DatabaseManager.GetInstance().GetDeviceModel();
                // A missing device row is retried once after 500 ms before the data-not-found page
                // is shown.
                if (deviceModel == null)
                {
                    await Task.Delay(500);
                    deviceModel = await DatabaseManager.GetInstance().GetDeviceModel();
                }
                if (deviceModel != null)
                {
                    _deviceModel = deviceModel;
                    var device = deviceModel;
                    // The synced device id must equal the sync username, or the invalid-data page
                    // is shown. A null device id throws here and is caught below.
                    if (device.device_unique_id.Equals(_syncParamsResponse.sync_un))
                    {
                        if (device.is_active)
                        {
                            // Stored credentials, when present, are copied into local storage
                            // before the main page opens.
                            var amazonCredentials = await DatabaseManager.GetInstance().GetAmazonCredentials();
                            if(amazonCredentials != null)
                            {
                                LocalPropertiesStorage.SaveAmazonAccessKey(amazonCredentials.AccessKey);
                                LocalPropertiesStorage.SaveAmazonSecretKey(amazonCredentials.SecretKey);
                            }

                            GoToHome();
                        }
                        else
                        {
                            string url = "ErrorMessagePage?tag=InactiveDevice";
                            _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                        }
                    }
                    else
                    {
                        string url = "ErrorMessagePage?tag=InvalidData";
                        _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                    }
                }
                else
                {
                    string url = "ErrorMessagePage?tag=DataNotFound";
                    _syncProcessCallback.MoveToNextPage("ErrorMessagePage", url);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("FirstSyncHelper -> ValidateSyncData : " + e.Message);
                Logging.LogException(e);
            }
        }
    }
}
