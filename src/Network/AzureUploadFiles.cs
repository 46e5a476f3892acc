/*
 * Uploads a caller-supplied stream to an Azure file share, under a folder chosen by server type
 * and device id. It returns true when it finishes and false when an exception is caught and
 * logged. The connection string comes from the application's StorageConnectionString property when
 * that is present and non-null, and otherwise from the built-in value. The share must already
 * exist, but the device folder is created on demand.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Models;
using Syrovex.Utils;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.File;

namespace Syrovex.Network
{
    public class AzureUploadFiles
    {
        private static AzureUploadFiles uploadFilesAPI;
        /// <summary>
        /// Created on the first read of GetInstance and reused after that; the getter takes no
        /// lock.
        /// </summary>
        public static AzureUploadFiles GetInstance
        {
            get
            {
                if (uploadFilesAPI == null)
                    uploadFilesAPI = new AzureUploadFiles();
                return uploadFilesAPI;
            }
        }

        /// <summary>
        /// Also returns true when the share does not exist, in which case nothing is uploaded and
        /// no folder is created.
        /// </summary>
        public async Task<bool> GetFileStreamFromStorageAsync(string shareName, FileInfoModel fileInfo)
        {
            try
            {
                string directoryRef = GetServerFolderPath();
                int deviceId = LocalPropertiesStorage.GetDeviceId();

                // A StorageConnectionString setting (the host sets it) points the upload at another store.
                var connectionString = Xamarin.Forms.Application.Current.Properties.TryGetValue("StorageConnectionString", out var setting) && setting != null
                    ? setting.ToString() : "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>";
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(connectionString);
                CloudFileClient fileClient = storageAccount.CreateCloudFileClient();

                //Get Share reference Name using Storage account
                CloudFileShare share = fileClient.GetShareReference(shareName);
                if (await share.ExistsAsync())
                {
                    CloudFileDirectory rootDir = share.GetRootDirectoryReference();
                    // For device id 42 on the Dev server this resolves to Device_Data/Dev/42
                    // beneath the share root, and the file keeps fileInfo.Name inside that folder.
                    CloudFileDirectory deviceDir = rootDir.GetDirectoryReference(directoryRef + "/" + deviceId.ToString());
                    await deviceDir.CreateIfNotExistsAsync();
                    CloudFile cloudFile = deviceDir.GetFileReference(fileInfo.Name);
                    // The upload is awaited, so upload errors are caught and logged below.
                    await cloudFile.UploadFromStreamAsync(fileInfo.stream);
                }
                return true;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// Maps Dev and Staging to their own folders, and every other server type, Live included,
        /// to Device_Data/Live.
        /// </summary>
        private string GetServerFolderPath()
        {
            string serverFolderPath = "";
            ServerType serverType = WebServerSettings.GetServerType();

            switch (serverType)
            {
                case ServerType.Dev:
                    serverFolderPath = "Device_Data/Dev";
                    break;

                case ServerType.Staging:
                    serverFolderPath = "Device_Data/Staging";
                    break;

                default:
                    serverFolderPath = "Device_Data/Live";
                    break;
            }

            return serverFolderPath;
        }
    }
}
