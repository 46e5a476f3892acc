/*
 * Performs a hard reset. It uploads pending time logs when the database has changes, clears the
 * in-memory repositories and database instance, and deletes the database. It then wipes local
 * properties except the reset count, sensor flag and last admin retry time, restores the server
 * type and optionally restarts from the first page.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Helper
{
    public class ResetDatabaseHelper
    {
        public async Task PushNotificationResetData(bool isDisplayAlert, bool isRestart = true)
        {
            if (isDisplayAlert)
            {
                LocalPropertiesStorage.SaveIsResetDB(true);
                await ((App)Application.Current)
                        .AppDisplayAlert("Sorry for the inconvenience! Unable to sync device. Need to reset app.");
            }

            // The server type is read before anything is cleared, so it can be written back after
            // the wipe.
            ServerType serverType = WebServerSettings.GetServerType();
            ClearDataAndRestartApp(serverType,isRestart);
        }

        public async void ClearDataAndRestartApp(ServerType serverType, bool isRestart = true)
        {
            LocalPropertiesStorage.WriteInLocalLog("Hard reset");
            if (LocalPropertiesStorage.GetIsDBHasChanges())
            {
                UploadDataHelper uploadDataHelper = new UploadDataHelper();
                // The callback ignores uploadState and message, so the wipe and restart run
                // whether or not the upload succeeded.
                uploadDataHelper.UploadTimeLogs(async (UploadState uploadState, string message) => {
                    ClearAllAppData();

                    WebServerSettings.SaveServerType(serverType);

                    if (isRestart)
                    {
                        await ((App)Application.Current).StartAppFromFirstPage();
                    }
                });
            }
            else
            {
                ClearAllAppData();

                WebServerSettings.SaveServerType(serverType);

                if (isRestart)
                {
                    await ((App)Application.Current).StartAppFromFirstPage();
                }
            }
        }

        /// <summary>
        /// Instances are cleared before the database file is deleted.
        /// </summary>
        private void ClearAllAppData()
        {
            ClearAllVariables();
            ClearDB();
            ClearSP();
            GC.Collect();
        }

        private void ClearAllVariables()
        {
            AppSettingsRepository.GetInstance().Clear();
            SignInSignOutRepository.GetInstance().Clear();
            Syrovex.Database.SyncLogsTableManager.GetInstance().ClearInstance();
            DatabaseManager.GetInstance().ClearInstance();
        }

        /// <summary>
        /// ClearSP has no await, so it finishes before the caller saves the server type. The three
        /// kept values are read first and written back after ClearAllSP.
        /// </summary>
        private async void ClearSP()
        {
            LocalPropertiesStorage.WriteInLocalLog("Reset");
            var dbCount = LocalPropertiesStorage.GetDBResetCount();
            var lastAdminRetryDate = LocalPropertiesStorage.GetSavedLastAdminRetryDateTime();
            var hasSensor = LocalPropertiesStorage.GetIsSensorPresent();
            LocalPropertiesStorage.ClearAllSP();
            LocalPropertiesStorage.SaveDBResetCount(dbCount);
            LocalPropertiesStorage.SaveIsSensorPresent(hasSensor);
            LocalPropertiesStorage.SaveLastAdminRetryDateTime(lastAdminRetryDate);
        }

        private void ClearDB()
        {
            DependencyService.Get<ISQLDatabaseService>().DeleteDatabase();
        }

    }
}
