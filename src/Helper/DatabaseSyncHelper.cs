/*
 * Starts, cancels and finishes database synchronization, and keeps a standby timer that retries
 * sync while local changes are still unsynced. Instance methods fetch sync credentials from the
 * REST service, build SyncParams and hand them to the background sync service, which reports back
 * through the status callback. The static UpdateOnSyncCompleted and UpdateOnSyncError methods
 * record the outcome: they write a row to the sync log table, report status to the server and
 * broadcast a SyncStatusMessage. State is shared through LocalPropertiesStorage flags (sync
 * running, DB has changes, sync failed, last sync time) and through static fields, so the standby
 * timer and the cancellation values are common to every instance.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Syrovex.Data;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;

using static Zumero.ZumeroClient;

namespace Syrovex.Helper {
    public class DatabaseSyncHelper {
        /// <summary>
        /// Handle that AttemptSyncCancel passes to Cancel; it is static, so every instance and
        /// caller sees the same value.
        /// </summary>
        public static int syncCancellationToken;
        /// <summary>
        /// Phase of the most recent sync; AttemptSyncCancel reads it to decide whether there is
        /// anything to cancel.
        /// </summary>
        public static int syncLastPhase;

        private readonly ISyncStatusCallback syncStatusCallback;
        /// <summary>
        /// May start null, in which case StartSync fetches credentials; StartSyncAfterGetCredential
        /// replaces it on every successful call.
        /// </summary>
        private SyncParams _syncParams;

        private readonly ISyncService syncService;
        private readonly IRestService restService;

        /// <summary>
        /// Standby timer subscription; it is static together with _isTimerStarted, so at most one
        /// timer runs across all instances.
        /// </summary>
        private static IDisposable _disposable;
        private static bool _isTimerStarted;

        /// <summary>
        /// Both arguments are optional: without params the credentials are fetched on the first
        /// start, and without a callback the error notifications are skipped through the
        /// null-conditional calls.
        /// </summary>
        public DatabaseSyncHelper(SyncParams syncParams = null, ISyncStatusCallback syncStatusCallback = null) {
            CommonUtil.UpdateDeviceInfo();
            this.syncStatusCallback = syncStatusCallback;
            _syncParams = syncParams;
            syncService = new BaseSyncService();
            restService = new RestService();
        }

        /// <summary>
        /// Reuses cached credentials when present and otherwise fetches them with argument "1".
        /// Unlike StartSyncAfterGetCredential, it does not refuse to start when the running flag is
        /// set; the flag is only logged. When offline it returns NoInternet without notifying the
        /// callback.
        /// </summary>
        public async Task<SyncStartState> StartSync(string start_from = "Manual sync request") {
            bool IsSyncRunning = LocalPropertiesStorage.GetIsSyncRunning();
            Logging.LogEvent("SyncType = " + start_from + " IsSyncRunning = " + IsSyncRunning.ToString());
            bool conn = DeviceInfoHelper.GetInstance.IsDeviceConnected;
            if (conn) {
                if (_syncParams is null) {
                    Logging.LogEvent("DatabaseSyncHelper -> StartSync -> GetSyncAuthApi");
                    SyncParamsResponse syncParamsResponse = await restService.GetSyncAuthApi("1");
                    if (syncParamsResponse != null) {
                        _syncParams = new SyncParams() {
                            DBFile = syncParamsResponse.sync_dbfile,
                            Password = syncParamsResponse.sync_pw,
                            URL = syncParamsResponse.sync_ws,
                            User = syncParamsResponse.sync_un
                        };
                        Logging.LogEvent("DatabaseSyncHelper -> StartSync -> StartDatabaseSync(" + start_from + ")");
                        StartDatabaseSync(start_from);
                        return SyncStartState.Started;
                    }

                    Logging.LogEvent("StartSync: Sync credential = null");
                    syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnError);
                    return SyncStartState.InvalidCredential;
                } else {
                    StartDatabaseSync(start_from);
                    return SyncStartState.Started;
                }
            } else {
                return SyncStartState.NoInternet;
            }
        }

        /// <summary>
        /// Arms the standby timer only when a sync has completed before (a last sync time is
        /// stored) and local changes are pending; otherwise it does nothing.
        /// </summary>
        public void SyncOnGoToBackground(string startFrom = "Manual sync request") {
            bool hasDBChanges = LocalPropertiesStorage.GetIsDBHasChanges();
            if (IsBackgroundSyncActive() && hasDBChanges) {
                Logging.LogEvent("SyncOnGoToBackground : BGSync on standby");
                StartSyncTimer(startFrom);
            }
        }

        /// <summary>
        /// Always fetches fresh credentials and checks guards in this order: low battery, already
        /// running, offline, missing credentials. Every return path except ExecutingCmd clears
        /// Constants.SCHEDULER_TRIGGERED_SYNC.
        /// </summary>
        public async Task<SyncStartState> StartSyncAfterGetCredential(string start_from = "Manual sync request") {
            try {
                bool IsSyncRunning = LocalPropertiesStorage.GetIsSyncRunning();
                Logging.LogEvent("StartSync: SyncType = " + start_from + " IsSyncRunning = " + IsSyncRunning.ToString());

                // Check battery level before proceeding with sync
                int batteryLevel = DeviceInfoHelper.GetInstance.BatteryLevel;
                // A reading of 0 is not treated as low, so only 1 to 9 percent stops the sync; for
                // example a charge level of 0.095 gives 9 and returns BatteryLow.
                if (batteryLevel > 0 && batteryLevel < 10) {
                    Logging.LogEvent("StartSyncAfterGetCredential: Skipping sync - Battery less than 10%");
                    Constants.SCHEDULER_TRIGGERED_SYNC = false;
                    return SyncStartState.BatteryLow;
                }

                if (!IsSyncRunning) {
                    bool conn = DeviceInfoHelper.GetInstance.IsDeviceConnected;
                    if (conn) {
                        SyncParamsResponse syncParamsResponse;
                        // Scheduler and background-triggered runs request credentials with "0";
                        // every other source uses "1".
                        if (start_from == "Scheduler sync request" || start_from == "BGRefresh sync request" || start_from == "BGProcess sync request") {
                            Logging.LogEvent("DatabaseSyncHelper -> Calling GetSyncAuth(0)");
                            syncParamsResponse = await restService.GetSyncAuthApi("0");
                        } else {
                            Logging.LogEvent("DatabaseSyncHelper -> Calling GetSyncAuth()");
                            syncParamsResponse = await restService.GetSyncAuthApi("1");
                        }

                        if (syncParamsResponse != null) {
                            _syncParams = new SyncParams() {
                                DBFile = syncParamsResponse.sync_dbfile,
                                Password = syncParamsResponse.sync_pw,
                                URL = syncParamsResponse.sync_ws,
                                User = syncParamsResponse.sync_un
                            };
                            // A positive remote_cmd is handled first. The sync starts later only
                            // if the command's completion callback reports true, and this method
                            // returns ExecutingCmd at once without waiting for that callback.
                            if (syncParamsResponse.remote_cmd > 0) {
                                AdminCommandsHelper adminCommands = new AdminCommandsHelper();
                                adminCommands.ActionOnRemoteCmd(syncParamsResponse.remote_cmd, syncStatusCallback, (bool status) => {
                                    if (status) {
                                        StartDatabaseSync(start_from);
                                    }
                                });
                                return SyncStartState.ExecutingCmd;
                            }
                            StartDatabaseSync(start_from);
                            Constants.SCHEDULER_TRIGGERED_SYNC = false;
                            return SyncStartState.Started;
                        }

                        Logging.LogEvent("StartSync: Sync credential = null");
                        syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnError);
                        Constants.SCHEDULER_TRIGGERED_SYNC = false;
                        return SyncStartState.InvalidCredential;
                    }

                    Logging.LogEvent("StartSync: NoInternet");
                    syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnError);
                    Constants.SCHEDULER_TRIGGERED_SYNC = false;
                    return SyncStartState.NoInternet;
                }

                Logging.LogEvent("StartSync: AlreadyRunning");
                syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnAlreadyRunning);
                Constants.SCHEDULER_TRIGGERED_SYNC = false;
                return SyncStartState.AlreadyRunning;

            } catch (Exception ex) {
                Logging.LogException(ex);
                syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnError);
                Constants.SCHEDULER_TRIGGERED_SYNC = false;
                // Any exception clears the running flag, so a later call is not refused as
                // AlreadyRunning, and the failure is returned as NoInternet.
                LocalPropertiesStorage.SaveIsSyncRunning(false);
                return SyncStartState.NoInternet;
            }
        }

        /// <summary>
        /// Returns false when the last phase is success or not started, and on any exception. When
        /// the running flag is set, it clears the flag before calling Cancel with the shared token;
        /// when the flag is not set, it returns true without cancelling anything.
        /// </summary>
        internal static bool AttemptSyncCancel() {
            try {
                Logging.LogEvent("Sync -> AttemptSyncCancel");
                if (syncLastPhase == 2 || syncLastPhase == 0) { //success || not started
                    return false;
                }

                bool syncIsRunning = LocalPropertiesStorage.GetIsSyncRunning();
                try {
                    if (syncIsRunning) {
                        LocalPropertiesStorage.SaveIsSyncRunning(false);
                        Logging.LogEvent("Sync->AttemptSyncCancel syncCancellationToken -> : " + syncCancellationToken.ToString());
                        Cancel(syncCancellationToken);
                        return true;
                    }
                } catch (Exception e) {
                    Logging.LogException(e);
                    return false;
                }
                return true;
            } catch (Exception e) {
                Logging.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Passes the current _syncParams to the sync service. Exceptions are logged and swallowed,
        /// so callers still report Started if the hand-off throws.
        /// </summary>
        private void StartDatabaseSync(string start_from) {
            try {
                if (syncService != null) {
                    Logging.LogEvent("DatabaseSyncHelper -> StartDatabaseSync() -> StartBackgroundSync");
                    syncService.StartBackgroundSync(_syncParams, start_from, syncStatusCallback);
                } else {
                    Logging.LogEvent("DatabaseSyncService->StartDatabaseSync->Error : Sync service is null");
                }

            } catch (Exception e) {
                Logging.LogException(e);
            }
        }

        /// <summary>
        /// The first tick comes 5 minutes after arming and then every 15 minutes. Each tick
        /// re-checks the changes flag: with changes it starts a credentialed sync without awaiting
        /// it, and without changes it stops the timer. A second call while the timer is armed is
        /// ignored, so the first startFrom value is kept.
        /// </summary>
        private void StartSyncTimer(string startFrom = "Manual sync request") {
            if (!_isTimerStarted) {
                _isTimerStarted = true;
                Logging.LogEvent("Start standby sync timer");
                _disposable = Observable.Timer(TimeSpan.FromMinutes(5),
                        TimeSpan.FromMinutes(15))
                    .Subscribe(x => {
                        Logging.LogEvent("Notify standby sync timer");
                        bool hasDBChanges = LocalPropertiesStorage.GetIsDBHasChanges();
                        if (hasDBChanges) {
                            StartSyncAfterGetCredential(startFrom);
                        } else {
                            StopSyncTimerIfStarted();
                        }
                    });
            }
        }

        /// <summary>
        /// The flag guard keeps Dispose from running twice or before any timer exists.
        /// </summary>
        private void StopSyncTimerIfStarted() {
            if (_isTimerStarted) {
                _isTimerStarted = false;
                Logging.LogEvent("Stop standby sync timer");
                _disposable.Dispose();
            }
        }

        /// <summary>
        /// The change and failure flags are cleared first, then the log row is written, then the
        /// repository is refreshed and status 1 is sent to the server, and only then is the UI
        /// told. An inactive device is sent to the error page on the main thread instead of
        /// receiving the CompletedOnSuccess message.
        /// </summary>
        internal static async Task UpdateOnSyncCompleted(string syncLogs, DeviceSyncLogTable deviceSyncLogTable) {
            LocalPropertiesStorage.SaveIsDBHasChanges(false);
            LocalPropertiesStorage.SaveIsDBSyncFailed(false);
            //update sync log
            await UpdateSyncLogTableAfterSyncFinish("Success", syncLogs, deviceSyncLogTable);

            await UpdateDataAfterSync(syncLogs);

            //Go to error page for inactive device
            if (!LocalPropertiesStorage.GetDeviceIsActive()) {
                Device.BeginInvokeOnMainThread(async () => {
                    await ((App)Application.Current).GotoErrorPage("InactiveDevice");
                });
            } else {
                SendSyncStatusMessage(SyncResultStatus.CompletedOnSuccess);
            }
        }

        /// <summary>
        /// Cancellation is logged as "Cancel" and stays local. The three error statuses are logged
        /// as "Fail" and also reported to the server with status 0 and the short error followed by
        /// the full log. Any other status matches no case, so nothing is recorded or sent; both
        /// handled branches mark the sync as failed.
        /// </summary>
        internal static async Task UpdateOnSyncError(SyncResultStatus syncResultStatus, string shortError, string errorLog, DeviceSyncLogTable deviceSyncLogTable) {
            string syncIdentifire = "Fail";
            switch (syncResultStatus) {
                case SyncResultStatus.StopOnCancel:
                    syncIdentifire = "Cancel";
                    LocalPropertiesStorage.SaveIsDBSyncFailed(true);
                    await UpdateSyncLogTableAfterSyncFinish(syncIdentifire, errorLog, deviceSyncLogTable);
                    SendSyncStatusMessage(syncResultStatus);
                    break;
                case SyncResultStatus.StopOnError:
                case SyncResultStatus.StopOnAuthenticationError:
                case SyncResultStatus.StopOnSqlError:
                    LocalPropertiesStorage.SaveIsDBSyncFailed(true);
                    await UpdateSyncLogTableAfterSyncFinish(syncIdentifire, errorLog, deviceSyncLogTable);
                    IRestService restService = new RestService();
                    await restService.UpdateSyncStatusApi(new UpdateSyncStatusModel() { Sync_status = 0, Sync_desc = shortError + errorLog });
                    SendSyncStatusMessage(syncResultStatus);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no log row is given. The stop time is stamped now and the running time
        /// is derived from the start and stop strings, then the row is inserted and older rows are
        /// pruned. Exceptions are logged and swallowed, so the completion and error paths continue.
        /// </summary>
        private static async Task UpdateSyncLogTableAfterSyncFinish(string syncStatus, string syncLogs, DeviceSyncLogTable deviceSyncLogTable) {
            try {
                if (deviceSyncLogTable != null) {
                    AppCenterLogging.LogEvent("DatabaseSyncHelper -> UpdateSyncLogTableAfterSyncFinish -> syncStatus = " + syncStatus + " StartedAt = " + deviceSyncLogTable.sync_start_time);
                    Logging.LogEvent("UpdateSyncLogTableAfterSyncFinish : syncStatus = " + syncStatus + " StartedAt = " + deviceSyncLogTable.sync_start_time);
                    deviceSyncLogTable.sync_status = syncStatus;
                    deviceSyncLogTable.sync_log = syncLogs;

                    deviceSyncLogTable.sync_stop_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");
                    deviceSyncLogTable.sync_running_time = AppDateTime.GetDateTimeDifference(deviceSyncLogTable.sync_start_time, deviceSyncLogTable.sync_stop_time);
                    await SyncLogsTableManager.GetInstance().InsertRow(deviceSyncLogTable);
                    await SyncLogsTableManager.GetInstance().DeleteOldRows();
                }
            } catch (Exception e) {
                Logging.LogException(e);
            }
        }    

        private static async Task UpdateDataAfterSync(string syncLogs) {
            // Saving the last sync time here is what makes IsBackgroundSyncActive return true for
            // later standby syncs.
            LocalPropertiesStorage.SaveLastSyncDateTime();
            Logging.LogEvent("Updating data after of syncLogs");
            await CommonUtil.UpdateRepository();
            IRestService restService = new RestService();
            await restService.UpdateSyncStatusApi(new UpdateSyncStatusModel() { Sync_status = 1, Sync_desc = "" });
        }

        private static void SendSyncStatusMessage(SyncResultStatus syncStatus) {
            SyncStatusMessage syncStatusMessage = new SyncStatusMessage() { syncStatus = syncStatus };
            // Subscribers receive this only if they listen for SyncStatusMessage with the key
            // "BackgroundSync".
            MessagingCenter.Send(syncStatusMessage, "BackgroundSync");
        }

        /// <summary>
        /// True whenever a last sync time is stored, even an empty one; only null means no sync has
        /// completed.
        /// </summary>
        private bool IsBackgroundSyncActive() {
            string backgroundSyncTime = LocalPropertiesStorage.GetSavedLastSyncDateTime();
            if(backgroundSyncTime != null) {
                return true;
            }
            return false;
        }

        private bool hasSiteChanged() {
            string site_name = AppSettingsRepository.GetInstance().LocationDetails.location_name;
            int site_id = AppSettingsRepository.GetInstance().LocationDetails.client_id;
            return false;
        }
    }
}
