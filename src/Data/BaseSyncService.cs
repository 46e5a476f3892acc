/*
 * Runs a ZumeroClient database sync on a background task and reports its outcome.
 * StartBackgroundSync admits one sync at a time by checking an in-memory flag, a persisted flag
 * and a rebuild flag under a lock. It then calls Sync, and a continuation turns the result into
 * completion or error handling through DatabaseSyncHelper and the caller's callback. Sync arms a
 * one-shot timeout timer that asks DatabaseSyncHelper to cancel, maps exceptions to result codes,
 * runs a fingerprint sync when a sensor is present, and clears the running flag in a finally
 * block. SetSyncRunning keeps the field and the persisted copy of the running flag together.
 */
using System;
using System.Threading.Tasks;
using Zumero;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Services.Fingerprint;
using Syrovex.Models;
using Syrovex.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syrovex.Helper;
using Syrovex.Services;
using Syrovex.Database.Tables;
using System.Timers;

namespace Syrovex.Data

{
    /// <summary>
    /// Exposes the basic functions to make Zumero work.
    /// This class has the backend of the syncervice.
    /// </summary>
    public class BaseSyncService : ISyncService
    {
        /// <summary>
        /// In-memory copy of the running flag. StartBackgroundSync reloads it from
        /// LocalPropertiesStorage, and SetSyncRunning writes both copies.
        /// </summary>
        private bool _isSyncRunning = false;
        /// <summary>
        /// Static, so the check-and-set in StartBackgroundSync is serialized across every instance
        /// of this class.
        /// </summary>
        private static readonly object _syncStartLock = new object();
        /// <summary>
        /// Arms the one-shot timeout for Sync. Removing the handler before adding it keeps exactly
        /// one subscription however often this is called on the same timer, so a timeout raises one
        /// cancel rather than one per earlier call.
        /// </summary>
        public void setSyncTimeoutTimer()
        {
            // Read on each call, so a changed SyncTimerTimeout applies to the next sync;
            // System.Timers.Timer takes the interval in milliseconds.
            syncTimeoutTimer.Interval = AppSettingsRepository.GetInstance().SyncTimerTimeout;
            // With AutoReset false the timer fires at most once per arming; Sync stops it on the
            // success path.
            syncTimeoutTimer.AutoReset = false;
            syncTimeoutTimer.Enabled = true;
            syncTimeoutTimer.Elapsed -= Timer_Elapsed_SyncTimeout;
            syncTimeoutTimer.Elapsed += Timer_Elapsed_SyncTimeout;
            syncTimeoutTimer.Start();
            LocalPropertiesStorage.WriteInLocalLog("SyncService -> setSyncTimeoutTimer() -> SyncTimeout " + (AppSettingsRepository.GetInstance().SyncTimerTimeout / Constants.MILLISECOND_PER_MINUTE).ToString() + " minutes");
        }

        private System.Timers.Timer syncTimeoutTimer = new System.Timers.Timer();
        /// <summary>
        /// Raised on a thread-pool thread when the timeout elapses, while ZumeroClient.Sync may
        /// still be blocking the sync task. The progress handler in Sync stores the latest
        /// cancellation token and phase in static fields of DatabaseSyncHelper, the same helper
        /// this handler asks to cancel.
        /// </summary>
        public void Timer_Elapsed_SyncTimeout(object sender, ElapsedEventArgs e)
        {
           
            AppCenterLogging.LogEvent("SyncService -> Timer_Elapsed_SyncTimeout -> Cancelled Sync " + (AppSettingsRepository.GetInstance().SyncTimerTimeout / Constants.MILLISECOND_PER_MINUTE).ToString() + " minutes");
            LocalPropertiesStorage.WriteInLocalLog("Sync Timeout-> Sync exceeded " + (AppSettingsRepository.GetInstance().SyncTimerTimeout / Constants.MILLISECOND_PER_MINUTE).ToString() + " minutes. Cancelling sync");
            DatabaseSyncHelper.AttemptSyncCancel();
            
        }

        /// <summary>
        /// Starts the background sync
        /// </summary>
        /// <param name="syncParams">sync params including url, user, password, etc.</param>
        /// <param name="startFrom">Description to what started the background sync</param>
        /// <param name="syncResultCallback">Callback to return progrress and sync results to the user interface</param>
        public void StartBackgroundSync(SyncParams syncParams, string startFrom, ISyncStatusCallback syncResultCallback)
        {
            // These locals receive Sync's out parameters inside the task and are read by the
            // continuation after the task finishes. They stay empty when the start is refused.
            string errorString = "";

            string shortError = "";

            // Refreshes the field from persisted storage, so a running state saved through
            // LocalPropertiesStorage is seen by the check below.
            _isSyncRunning = LocalPropertiesStorage.GetIsSyncRunning();

            // Created per call and filled only when the sync actually starts; both branches of the
            // continuation that do work receive it.
            var _deviceSyncLogTable = new DeviceSyncLogTable();

            var backgroundSyncTask = Task.Run(() =>
            {

                // A sync is refused while another sync or a database rebuild is running; the check
                // and SetSyncRunning(true) happen together under a lock, so only one start passes.
                bool startSync;
                lock (_syncStartLock)
                {
                    startSync = !_isSyncRunning && !LocalPropertiesStorage.GetIsSyncRunning() && !AppSettingsRepository.GetInstance().IsRebuildRunning;
                    if (startSync)
                        SetSyncRunning(true);
                }
                if (startSync)
                {
                    // Start metadata is filled only on the admitted path, with a 24-hour timestamp
                    // string.
                    _deviceSyncLogTable.sync_start_by = startFrom;
                    
                    _deviceSyncLogTable.sync_start_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");
                    Logging.LogEvent("SyncService -> StartBackgroundSync -> Sync()");
                    // Sync runs synchronously on this pool thread. syncParams is passed by ref, so
                    // what Sync writes to it, including SyncDescription, is what the continuation
                    // reads.
                    return Sync(ref syncParams, syncResultCallback, out errorString, out shortError);
                }
                else
                {
                    // A refused start comes back as a status and reaches the default branch of the
                    // continuation like any other non-success result.
                    return SyncResultStatus.StopOnAlreadyRunning;
                }
            });
            // The async lambda makes ContinueWith return a task wrapping another task. Nothing
            // here awaits it, so StartBackgroundSync returns before the sync or the result
            // handling finishes.
            backgroundSyncTask.ContinueWith(async (antecedent) =>
            {
                // Result does not block here because a continuation runs only after its antecedent
                // has finished.
                switch (antecedent.Result)
                {
                    case SyncResultStatus.CompletedOnSuccess:
                        await DatabaseSyncHelper.UpdateOnSyncCompleted(syncParams.SyncDescription, _deviceSyncLogTable);
                        if (syncResultCallback != null)
                            syncResultCallback.SyncCompletedCallback();
                        break;
                    // Sync assigns a final status on every path through its try and catch, so
                    // InProcess is not expected here and this case does no work.
                    case SyncResultStatus.InProcess:
                        break;
                    default:
                       await DatabaseSyncHelper.UpdateOnSyncError(antecedent.Result, shortError, errorString, _deviceSyncLogTable);
                        if (syncResultCallback != null)
                            syncResultCallback.SyncErrorCallback(antecedent.Result);
                        break;
                }
            });

        }
        /// <summary>
        /// Reports only the in-memory flag, which reflects persisted storage as of the last reload
        /// or SetSyncRunning call.
        /// </summary>
        public bool IsSyncRunning()
        {
            return _isSyncRunning;
        }
        /// <summary>
        /// Keeps the field and the persisted flag in step and logs each change. Sync calls it on
        /// entry and in its finally block.
        /// </summary>
        private void SetSyncRunning(bool isRunning)
        {

            _isSyncRunning = isRunning;
            LocalPropertiesStorage.SaveIsSyncRunning(isRunning);
            LocalPropertiesStorage.WriteInLocalLog("SetSyncRunning : " + isRunning);
           
        }
        /// <summary>
        /// Any exception from the quarantine call goes to the local log and is not rethrown.
        /// </summary>
        public void RevertLocalChanges()
        {

            try
            {
                ZumeroClient.QuarantineSinceLastSync(App.DatabasePath, null);
            }
            catch (Exception exception)
            {
                LocalPropertiesStorage.WriteInLocalLog("RevertLocalChanges : Error " + exception);
            }
            return;
        }
        /// <summary>
        /// Executes the sync. Includes the background sync, and fingerprints sync.
        /// Must run in another thread because it is long running. Will return errors, and progress (via the databaseSyncCallback).
        /// </summary>
        /// <param name="syncParams">sync params including url, user, password, etc. </param>
        /// <param name="databaseSyncCallback">Callback to return progrress and sync results to the user interface</param>
        /// <param name="errorString">out var containing the error message if any</param>
        /// <param name="syncShortErrorMessage">out var containing the short error message if any</param>
        public SyncResultStatus Sync(ref SyncParams syncParams, ISyncStatusCallback databaseSyncCallback, out string errorString, out string syncShortErrorMessage)
        {

            LocalPropertiesStorage.WriteInLocalLog("Sync : start");
            
            // Armed before the attempt time is saved; it stays running through ZumeroClient.Sync
            // and the fingerprint step until stopped on success.
            setSyncTimeoutTimer();
            LocalPropertiesStorage.WriteInLocalLog("SyncService -> Sync() -> SyncTimeout -> Start");
            AppCenterLogging.LogEvent("SyncService -> Sync() -> SyncTimeout -> Start");
            
            SyncResultStatus syncResult = SyncResultStatus.InProcess;
            // Set whether or not a caller already set it; the finally block clears it on every
            // exit from the try.
            SetSyncRunning(true);
            LocalPropertiesStorage.SetSaveLastSyncAttemptDateTime();
            errorString = "";
            syncShortErrorMessage = "";

            // ZumeroClient invokes this with the current phase. Phases 1 to 5 map to fixed texts,
            // and any other phase sends an empty text with zero progress.
            ZumeroClient.callback_progress_handler syncProgressHandler = new ZumeroClient.callback_progress_handler(
                (int cancellationToken, int phase, ulong bytesSoFar, ulong bytesTotal) =>
                {
                    DatabaseSyncHelper.syncCancellationToken = cancellationToken;
                    DatabaseSyncHelper.syncLastPhase = phase;
                    var progressText = "";
                    bool showPercentDone = false;
                    float percentDone = 0.0f;
                if (phase == 1)
                    {
                        progressText = "Data Sync - Preparing";
                        showPercentDone = false;

                    }
                    else if (phase == 2)
                    {
                        progressText = "Data Sync - Uploading";
                        showPercentDone = false;

                    }
                    else if (phase == 3)
                    {
                        progressText = "Data Sync - Waiting for response";
                        showPercentDone = false;

                    }
                    else if (phase == 4)
                    {
                        // Only the download phase reports a fraction. For 512 of 2048 bytes the
                        // fraction is 0.25, shown as 25% Downloaded. With doubles, a zero
                        // bytesTotal yields NaN or Infinity, not an exception.
                        percentDone = (float)((double)bytesSoFar / (double)bytesTotal);
                        int percentAsInt = (int)(percentDone * 100);
                        progressText = "Data Sync - " + percentAsInt + "% Downloaded";
                        showPercentDone = true;

                    }
                    else if (phase == 5)
                    {
                        progressText = "Data Sync - Applying Change";
                        showPercentDone = false;

                    }
                    // With a null callback, progress is only recorded in DatabaseSyncHelper.
                    if (databaseSyncCallback != null)
                    {
                        databaseSyncCallback.SyncProgressCallback(progressText, percentDone, showPercentDone);
                    }

                });
            LocalPropertiesStorage.WriteInLocalLog("After sync callback");
            AppCenterLogging.LogEvent("SyncService -> Sync() -> After Sync Callback");
            
            string postSyncSql = "{\"scheme_type\":\"table\",\"table\":\"users\"}";
            
                
            try
            {
                // Blocks until it returns or throws; the rest of the try runs only after it
                // returns.
                ZumeroClient.Sync(App.DatabasePath, App.DatabaseEncrptionKey, syncParams.URL, syncParams.DBFile, postSyncSql, syncParams.User, syncParams.Password, syncProgressHandler);
                
                syncParams.SyncDescription = "Sync completed successfully";

                LocalPropertiesStorage.WriteInLocalLog("FPSync : START");
                // Runs only when a sensor is recorded as present. An exception from it reaches the
                // same catch as a data sync failure, making the whole result an error.
                if (LocalPropertiesStorage.GetIsSensorPresent())
                {
                    Logging.LogEvent("SyncService -> Sync -> FingerprintDBSync");
                    DependencyService.Get<IFingerprintSyncService>().FingerprintDBSync(databaseSyncCallback);
                }
                LocalPropertiesStorage.WriteInLocalLog("FPSync : END");

                syncResult = SyncResultStatus.CompletedOnSuccess;
                LocalPropertiesStorage.WriteInLocalLog("SyncService -> Sync() -> SyncTimeout -> Stop");
                syncTimeoutTimer.Stop();
                AppCenterLogging.LogEvent("SyncService -> Sync() -> SyncTimeout -> Stop");
                
                
                LocalPropertiesStorage.WriteInLocalLog("Sync : completed");
                AppCenterLogging.LogEvent("SyncService -> Sync() -> SyncComplete");
                LocalPropertiesStorage.WriteInLocalLog("Sync : checking for updates");
                
                AppCenterLogging.LogEvent("SyncService -> Sync() -> Checking for updates");

            }
            catch (Exception exception)
            {
                // Starts as the full exception text. For ZumeroException the code maps 2504 and
                // 14024 to a cancel, replacing the text with Cancelled, 712 to an authentication
                // error, and any other code to a general error.
                errorString = exception.ToString();
                if (exception is ZumeroException)
                {
                    ZumeroException zumeroException = exception as ZumeroException;
                    if (zumeroException.ErrorCode == 2504 || zumeroException.ErrorCode == 14024)
                    {
                        errorString = "Cancelled";
                        syncResult = SyncResultStatus.StopOnCancel;
                        syncShortErrorMessage = "Failed - Sync Cancelled";
                    }
                    else if (zumeroException.ErrorCode == 712)
                    {
                        errorString = errorString + " - Authentication failed";
                        syncResult = SyncResultStatus.StopOnAuthenticationError;
                        syncShortErrorMessage = "Failed - Authentication failed";
                    }
                    else if (zumeroException.ErrorCode == 1)  //1 SQLITE_ERROR - SQL error or missing database
                    {
                        errorString = errorString + " - SQLite error code " + 1;
                        syncResult = SyncResultStatus.StopOnSqlError;
                        syncShortErrorMessage = "Failed - SQLite error";
                    }
                    else
                    {
                        syncResult = SyncResultStatus.StopOnError;
                        syncShortErrorMessage = "Failed - Sync Z Exception";
                    }

                    AppCenterLogging.LogEvent("SyncService -> Sync() -> Error " + errorString);
                    LocalPropertiesStorage.WriteInLocalLog("Sync : error " + errorString);
                }
                else
                {
                    // Other exceptions keep the full exception text and are not logged in this
                    // method.
                    syncResult = SyncResultStatus.StopOnError;
                    syncShortErrorMessage = "Failed - Sync Exception";
                }
                
            }
            finally
            {
                // Runs on success and on every caught failure, so the running flag is cleared
                // before the update check below.
                SetSyncRunning(false);
                
            }
            
                try
            {
                // Runs only on tablets. Its exceptions are logged and do not change syncResult.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    DependencyService.Get<IUpdateAppService>().UpdateAppVersion();
                }
            }
            catch (Exception exception)
            {
                
                AppCenterLogging.LogEvent("SyncService -> Sync() -> SyncTimeout -> Update Error " + exception.Message);
                LocalPropertiesStorage.WriteInLocalLog("Sync : Update Error " + exception.Message);
                
            }
            return syncResult;

        }



    }


    /// <summary>
    /// Plain holder with public fields. isDirty starts false, and propValue holds a Xamarin.Forms
    /// BindableProperty.
    /// </summary>
    public class column_properties
    {
        public string name;
        public string type;
        public bool notnull;
        public bool ispk;
        public bool isDirty = false;
        public BindableProperty propValue;
    }
}
