using System;
using System.Threading.Tasks;
using Syrovex.Events;
using Syrovex.Messages;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Helper
{
    /// <summary>
    /// Runs the admin tasks that the admin menu offers and the server can ask for through the
    /// remote_cmd of the sync credentials. Remote commands use the admin menu's numbers: 4 rebuild
    /// fingerprint sensor, 5 upload logs and database, 6 upload logs, 7 upload database, 9 reset
    /// database, 10 install the app update.
    /// </summary>
    public class AdminCommandsHelper
    {
        /// <summary>
        /// onFinished(true) lets the sync go on. A done command is cleared on the server; a failed
        /// one stays there to be retried with the next sync.
        /// </summary>
        public async void ActionOnRemoteCmd(int remoteCmd, ISyncStatusCallback syncStatusCallback, Action<bool> onFinished)
        {
            LocalPropertiesStorage.WriteInLocalLog("Remote command: " + remoteCmd);
            var uploadDataHelper = new UploadDataHelper();
            Action<UploadState, string> onUploaded = (uploadState, message) => Finish(uploadState == UploadState.Success, syncStatusCallback, onFinished);
            switch (remoteCmd)
            {
                case 4:
                    RebuildFingerprintSensor(syncStatusCallback, (isSuccess, message) => Finish(isSuccess, syncStatusCallback, onFinished));
                    break;
                case 5:
                    uploadDataHelper.UploadLogsAndDB(onUploaded);
                    break;
                case 6:
                    uploadDataHelper.UploadLogs(onUploaded);
                    break;
                case 7:
                    uploadDataHelper.UploadDB(onUploaded);
                    break;
                case 9:
                    // Cleared first, because the reset wipes the app and starts it again.
                    await new RestService().UpdateRemoteCmd();
                    await new ResetDatabaseHelper().PushNotificationResetData(false);
                    onFinished(false);
                    break;
                case 10:
                    // The new version clears the command once it runs (UpdateAppVersionInDevice).
                    LocalPropertiesStorage.SaveIsUpgradeInProgress(true);
                    await DependencyService.Get<IUpdateAppService>().UpdateAppVersion();
                    onFinished(true);
                    break;
                default:
                    Finish(true, syncStatusCallback, onFinished);
                    break;
            }
        }

        private async void Finish(bool isSuccess, ISyncStatusCallback syncStatusCallback, Action<bool> onFinished)
        {
            if (isSuccess)
                await new RestService().UpdateRemoteCmd();
            else
                syncStatusCallback?.SyncErrorCallback(SyncResultStatus.StopOnError);
            onFinished(isSuccess);
        }

        /// <summary>
        /// Loads the sensor again with every template in the database; progress goes to the
        /// callback. Refused while a sync or another rebuild runs.
        /// </summary>
        public async void RebuildFingerprintSensor(ISyncStatusCallback syncStatusCallback, Action<bool, string> onFinished)
        {
            var settings = AppSettingsRepository.GetInstance();
            if (LocalPropertiesStorage.GetIsSyncRunning() || settings.IsRebuildRunning)
            {
                onFinished(false, "Sync in progress. Please try again later.");
                return;
            }

            settings.IsRebuildRunning = true;
            bool isSuccess = false;
            try
            {
                await Task.Run(() => DependencyService.Get<IFingerprintSyncService>().DoFPCompleteSync(syncStatusCallback));
                isSuccess = true;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            settings.IsRebuildRunning = false;
            LocalPropertiesStorage.WriteInLocalLog("Rebuild fingerprint sensor: " + isSuccess);
            onFinished(isSuccess, isSuccess ? "Fingerprint sensor templates rebuilt successfully" : "Fingerprint sensor rebuild failed. Please try again.");
        }
    }
}
