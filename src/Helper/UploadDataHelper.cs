/*
 * Uploads diagnostic data in the background and reports the outcome through a callback. Each
 * public method first builds its payload on a worker task: a zipped log file, a zipped database
 * file, or a time-log CSV string. A continuation then uploads that payload and calls
 * uploadDelegate with Success or Failed and a user-facing message. File uploads go through
 * UploadFile, which skips missing or empty files and deletes the zip after each attempt. The
 * methods are async void, so callers cannot await them and learn the result only from the
 * delegate.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Helper
{
    public class UploadDataHelper
    {
        public async void UploadLogs(Action<UploadState, string> uploadDelegate)
        {
            // This is replaced inside Task.Run, and the continuation reads it only after the
            // antecedent has finished, so it sees the zip service's result.
            FileInfoModel fileInfo = new FileInfoModel();
            await Task.Run(() =>
            {
                fileInfo = DependencyService.Get<IZipFileService>().GetZipLogsFile();
            }).ContinueWith(async (antecedent) =>
            {
                // The continuation runs on ContinueWith's default scheduler, so this code and the
                // delegate call may run off the calling thread.
                bool isUploaded = await UploadFile(fileInfo);
                if (isUploaded)
                {
                    LocalPropertiesStorage.WriteInLocalLog("Logs has uploaded");
                    uploadDelegate(UploadState.Success, "Log file uploaded successfully");
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("Failed to upload logs");
                    uploadDelegate(UploadState.Failed, "Log file failed to upload. Try again.");
                }
            });
        }

        public async void UploadDB(Action<UploadState, string> uploadDelegate)
        {
            FileInfoModel fileInfo = new FileInfoModel();
            await Task.Run(() =>
            {
                fileInfo = DependencyService.Get<IZipFileService>().GetZipDBFile();
            }).ContinueWith(async (antecedent) =>
            {
                bool isUploaded = await UploadFile(fileInfo);
                if (isUploaded)
                {
                    LocalPropertiesStorage.WriteInLocalLog("DB has uploaded");
                    uploadDelegate(UploadState.Success, "DB file uploaded successfully");
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("Failed to upload DB");
                    uploadDelegate(UploadState.Failed, "DB file failed to upload. Try again.");
                }
            });
        }

        public async void UploadLogsAndDB(Action<UploadState, string> uploadDelegate)
        {
            FileInfoModel logFileInfo = new FileInfoModel();
            FileInfoModel dbFileInfo = new FileInfoModel();
            await Task.Run(() =>
            {
                logFileInfo = DependencyService.Get<IZipFileService>().GetZipLogsFile();
                dbFileInfo = DependencyService.Get<IZipFileService>().GetZipDBFile();
            }).ContinueWith(async (antecedent) =>
            {
                // Both uploads are always attempted, the DB one even after the log upload failed,
                // with a 100 ms pause between them.
                bool isLogUploaded = await UploadFile(logFileInfo);
                await Task.Delay(100);
                bool isDBUploaded = await UploadFile(dbFileInfo);

                LocalPropertiesStorage.WriteInLocalLog("Is Log Upload : " + isLogUploaded.ToString() + ", Is DB Upload : " + isDBUploaded.ToString());

                // Success needs both uploads to succeed. For example, log true and DB false
                // reports Failed, while the combined log line above still records each result
                // separately.
                if (isLogUploaded & isDBUploaded)
                {
                    uploadDelegate(UploadState.Success, "Logs and db uploaded successfully");
                }
                else
                {
                    uploadDelegate(UploadState.Failed, "Logs and db failed to upload. Please try again.");
                }
            });
        }

        public async void UploadTimeLogs(Action<UploadState, string> uploadDelegate)
        {
            string timeLogs = "";
            await Task.Run(() =>
            {
                timeLogs = Database.DatabaseManager.GetInstance().GetBackupTimelogsCSVString();
            }).ContinueWith(async (antecedent) =>
            {
                // A null or empty CSV skips the upload entirely and reports Failed with its own
                // message.
                if (!string.IsNullOrEmpty(timeLogs))
                {
                    bool isUploaded = await CommonUtil.UpdateTimeLogsToDeviceLogesTable("Timelog before reset db", timeLogs);
                    if (isUploaded)
                    {
                        LocalPropertiesStorage.WriteInLocalLog("Timelogs has uploaded");
                        uploadDelegate(UploadState.Success, "TimeLogs uploaded successfully");
                    }
                    else
                    {
                        LocalPropertiesStorage.WriteInLocalLog("Failed to upload timelogs");
                        uploadDelegate(UploadState.Failed, "TimeLogs failed to upload. Please try again.");
                    }
                }
                else
                {
                    LocalPropertiesStorage.WriteInLocalLog("Empty timelogs");
                    uploadDelegate(UploadState.Failed, "Timelogs data is empty!");
                }
            });
        }

        private async Task<bool> UploadFile(FileInfoModel fileInfo)
        {
            // A null or zero-size file returns false without uploading or deleting anything.
            if (fileInfo != null && fileInfo.Size > 0)
            {
                bool isUploaded = await AzureUploadFiles.GetInstance.GetFileStreamFromStorageAsync("dwp2", fileInfo);
                if (isUploaded)
                {
                    LocalPropertiesStorage.WriteInLocalLog("ZIP Upload: " + fileInfo.Name);
                }
                // The zip is deleted whether or not the upload succeeded, so each retry through
                // the public methods builds a new zip.
                DependencyService.Get<IZipFileService>().DeleteZipFile(fileInfo);
                return isUploaded;
            }
            return false;
        }
    }
}
