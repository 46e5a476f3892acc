using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syrovex.Services;
using Prism.Events;
using Syrovex.Models;
using Prism;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Syrovex.ViewModels;
using Syrovex.Database;
using System.Linq;
using Syrovex.ViewModels.Base;
using Syrovex.Helper;
using Syrovex.Views;
using System.Net.Http;

namespace Syrovex.Utils
{
    /// <summary>
    /// Static wrapper over Xamarin.Essentials Preferences. Each getter's default is what callers
    /// see before the key has ever been written or after ClearAllSP.
    /// </summary>
    public static class LocalPropertiesStorage
    {
        public static bool isFaceRecPage = false;
        #region Save Methods
        public static void WriteInLocalLog(string message)
        {
            DependencyService.Get<ILocalLogsService>().AppendLog(message);
        }
        #region SAVE
        /// <summary>
        /// Defaults to true, so a fresh install, or one whose preferences were cleared, reports a
        /// first open until SaveIsFirstOpen runs.
        /// </summary>
        public static bool GetIsFirstOpen()
        {
            bool val = true;
            val = Preferences.Get("IsFirstTimeOpenApp", true);
            return val;
        }
        public static void SaveIsFirstOpen()
        {
            bool val = false;
            Preferences.Set("IsFirstTimeOpenApp", val);
        }




        public static int GetDBResetCount()
        {
            return Preferences.Get("DBNameNo", 0);
        }

        public static void SaveDBResetCount(int count)
        {
            Preferences.Set("DBNameNo", count);

        }

        /// <summary>
        /// Read-modify-write with no lock. Two concurrent calls can both read the same count and
        /// store the same increment.
        /// </summary>
        public static void SaveDBResetCountIncrement()
        {
            var dbResetCount = GetDBResetCount() + 1;
            Preferences.Set("DBNameNo", dbResetCount);
           
        }

        public static bool GetIsSyncRunning()
        {
            return Preferences.Get("IsSyncRunning", false);
        }

        public static string GetLatestVersionDownloaded()
        {
            return Preferences.Get(Constants.SharedPreferences.SERVER_VERSION_ID, "");
        }

        public static void SetLatestVersionDownloaded(string version)
        {
            Preferences.Set(Constants.SharedPreferences.SERVER_VERSION_ID, version);
        }

        public static void SetDownloadPath(string path)
        {
            Preferences.Set(Constants.SharedPreferences.DOWNLOAD_PATH, path);
        }

        public static string GetDownloadPath()
        {
            return Preferences.Get(Constants.SharedPreferences.DOWNLOAD_PATH, "");
        }

        public static void SaveIsSyncRunning(bool isSyncRunning)
        {
            Preferences.Set("IsSyncRunning", isSyncRunning);
        }

        /// <summary>
        /// Defaults to true, so with no stored value the database is treated as having changes.
        /// </summary>
        public static bool GetIsDBHasChanges()
        {
            return Preferences.Get("DBHasChanges", true);
        }

        public static void SaveIsDBHasChanges(bool isDbHasChanges)
        {
            Preferences.Set("DBHasChanges", isDbHasChanges);
        }

        /// <summary>
        /// This will be used to store status of DB Sync
        /// </summary>
        public static bool GetIsDBSyncFailed()
        {
            return Preferences.Get("DBSyncFailed", false);
        }

        /// <summary>
        /// This will be used to store status of DBSync
        /// </summary>
        public static void SaveIsDBSyncFailed(bool isDbSyncFailed)
        {
            Preferences.Set("DBSyncFailed", isDbSyncFailed);
        }

        /// <summary>
        /// This is to save registration details so that we are able to re register app without
        /// opening new device registration page
        /// </summary>
        public static void SaveRegistrationDetails(RegistrationDetailsModel detailsModel)
        {
            // Stored as JSON under the key "RegsterDetail". The spelling must stay as it is, or
            // details saved earlier are no longer found.
            var json = JsonConvert.SerializeObject(detailsModel);
            Preferences.Set("RegsterDetail", json);
        }
        /// <summary>
        /// This will fetch details of device registartion i.e. when and what user logged in for 
        /// which client id api url etc..
        /// </summary>
        public static RegistrationDetailsModel GetRegistrationDetails()
        {
            RegistrationDetailsModel detailsModel = null;
            var json = Preferences.Get("RegsterDetail", "");

            // Returns null when nothing has been saved or after a clear. Invalid JSON makes
            // JsonConvert throw rather than return null.
            if (!string.IsNullOrEmpty(json))
            {
                detailsModel = JsonConvert.DeserializeObject<RegistrationDetailsModel>(json);
            }
            return detailsModel;
        }

        /// <summary>
        /// This is to save amazone accesskey
        /// </summary>
        public static void SaveAmazonAccessKey(string accessKey)
        {
            Preferences.Set("AmazonAccessKey", accessKey);
        }

        public static string GetAmazonAccessKey()
        {
            return Preferences.Get("AmazonAccessKey", null);
        }

        public static void SaveAmazonSecretKey(string secretKey)
        {
            Preferences.Set("AmazonSecretKey", secretKey);
        }

        public static string GetAmazonSecretKey()
        {
            return Preferences.Get("AmazonSecretKey", null);
        }

        /// <summary>
        /// This is get saved DB Sync date and time, returns null if not synced before
        /// </summary>
        public static string GetSavedLastSyncDateTime()
        {
            return Preferences.Get("LastSyncTime", null);

        }

        /// <summary>
        /// To save DB sync date and time after successfull DB download i.e. At the end of DB Download or update process
        /// </summary>
        public static void SaveLastSyncDateTime()
        {
            // Stored as a formatted string, for example "05/03/24 @ 14:07:09", not as a DateTime.
            // Anyone reading it back must parse this exact format.
            var dateTime = AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");

            Preferences.Set("LastSyncTime", dateTime);

        }

        /// <summary>
        /// To get device id for registartion result i.e. supervisor pin login screen
        /// </summary>
        public static int GetDeviceId()
        {
            return Preferences.Get("DeviceId", 0);
        }

        /// <summary>
        /// To save device id for registartion result i.e. supervisor pin login screen
        /// </summary>
        public static void SaveDeviceId(int deviceId)
        {
            // Writes only when the value differs, which avoids a preference write when the ID is
            // unchanged.
            if (GetDeviceId() != deviceId)
            {
                Preferences.Set("DeviceId", deviceId);
            }
        }

        /// <summary>
        /// To get Client id for registartion result i.e. supervisor pin login screen
        /// This returns default value 0 as stored in preferences
        /// </summary>
        public static int GetClientId()
        {
            return Preferences.Get("ClientId", 0);
        }

        /// <summary>
        /// To save Client id for registartion result i.e. supervisor pin login screen
        /// </summary>
        public static void SaveClientId(int clientId)
        {
            // Zero and negative IDs are ignored, so a stored client ID can never be reset to 0
            // through this method.
            if (clientId > 0)
            {
                if (GetClientId() != clientId)
                {
                    Preferences.Set("ClientId", clientId);
                }
            }
        }


        /// <summary>
        /// To get device status <para />
        /// True :- For active devices <para />
        /// false :- For inactive/deactivated devices
        /// </summary>
        public static bool GetDeviceIsActive()
        {
            // Defaults to true, so a device counts as active until it is explicitly marked
            // inactive.
            return Preferences.Get("DeviceIsActive", true);
        }
        public static void SaveIsSensorPresent(bool isPresent)
        {
            Preferences.Set("FINGERPRINT_SENSOR", isPresent);
        }
        public static bool GetIsSensorPresent()
        {
            return Preferences.Get("FINGERPRINT_SENSOR", false);
        }

        /// <summary>
        /// To save device status <para />
        /// True :- For active devices <para />
        /// false :- For inactive/deactivated devices
        /// </summary>
        public static void SaveDeviceIsActive(bool isActive)
        {
            Preferences.Set("DeviceIsActive", isActive);
        }

        /// <summary>
        /// Get saved retry count of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        /// <returns>Retry count saved in preferences under the key "AdminPinRetryCount".</returns>
        public static int GetSavedAdminPinRetryCount()
        {
            return Preferences.Get("AdminPinRetryCount", 0);
        }

        /// <summary>
        /// Save and increment retry count of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        public static void SaveAdminPinRetryCountIncrement()
        {
            // Counts up to 3 and then stops. A fourth call leaves the stored value at 3, so
            // callers can compare against 3 to detect lockout.
            var retryCount = GetSavedAdminPinRetryCount();
            retryCount++;
            if (retryCount <= 3)
            {
                Preferences.Set("AdminPinRetryCount", retryCount);
            }
        }

        /// <summary>
        /// Reset retry count of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        public static void SaveAdminPinRetryCountReset()
        {
            Preferences.Set("AdminPinRetryCount", 0);
        }

        /// <summary>
        /// Get saved last retry date and time in dd/MM/yy @ HH:mm:ss format of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        public static string GetSavedLastAdminRetryDateTime()
        {
            return Preferences.Get("AdminPinLastRetry", null);
        }

        /// <summary>
        /// Saves last retry date and time in dd/MM/yy @ HH:mm:ss format of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        public static void SaveLastAdminRetryDateTime()
        {
            var dateTime = AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss");
            Preferences.Set("AdminPinLastRetry", dateTime);
        }

        /// <summary>
        /// Saves last retry date and time of valid clients admin pin and repeat retry for AppSettingsRepository.
        /// AdminPinRetryCount times.
        /// </summary>
        public static void SaveLastAdminRetryDateTime(string currTime)
        {

            Preferences.Set("AdminPinLastRetry", currTime);
        }
        #endregion
        /// <summary>
        /// Determines whether db reset push received.
        /// </summary>
        /// <returns><c>true</c> if db reset push received; otherwise, <c>false</c>.</returns>
        #region Reset
        public static bool IsResetDB()
        {
            return Preferences.Get("ResetPush", false);
        }

        /// <summary>
        /// Saves the is reset DB.
        /// </summary>
        /// <param name="reset">If set to <c>true</c> reset.</param>
        public static void SaveIsResetDB(bool reset)
        {
            Preferences.Set("ResetPush", reset);
        }
        #endregion

        /// <summary>
        /// Generically serializes the specified Object to a JSON string and saves it as specified Key.
        /// </summary>
        /// <param name="key">The Key in the Preferences in which the JSON string should be saved.</param>
        /// <param name="obj">Object which should be serialized to a JSON string and Saved under specified key.</param>
        public static void SaveJsonObject(string key, object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            Preferences.Set(key, json);
        }
        /// <summary>
        /// Generically Retrieves a JSON string from the Preferences using the specified key, and deserializes it to the specified object type.
        /// </summary>
        /// <param name="key">Key from which the saved JSON string is to be retrieved.</param>
        /// <returns>T object specified as a generic type of the method.</returns>
        public static T GetJsonObject<T>(string key)
        {
            // An empty or missing key gives default(T), which is null for reference types and 0 or
            // false for value types.
            var json = Preferences.Get(key, string.Empty);

            if (!string.IsNullOrEmpty(json))
            {
                return JsonConvert.DeserializeObject<T>(json);
            }

            return default(T);
        }

        /// <summary>
        /// Gets the is upgrade in progress.
        /// </summary>
        /// <returns><c>true</c>, if upgrade progress was set, <c>false</c> otherwise.</returns>
        public static bool IsUpgradeInProgress()
        {
            // The key "IsAppUpgreding" keeps its spelling for compatibility with values already
            // stored.
            return Preferences.Get("IsAppUpgreding", false);
        }

        /// <summary>
        /// Saves the is upgrade progress flag
        /// </summary>
        /// <param name="isUgdrade">If set to <c>true</c> is upgrade in progress.</param>
        public static void SaveIsUpgradeInProgress(bool isUgdrade)
        {
            Preferences.Set("IsAppUpgreding", isUgdrade);
        }

        /// <summary>
        /// Saves the unique identifier secure.
        /// </summary>
        /// <returns>The unique identifier secure.</returns>
        /// <param name="id">Identifier.</param>
        public async static Task SaveUniqueIdSecure(string id)
        {
            // Virtual devices keep the ID in plain Preferences and real devices keep it in
            // SecureStorage. Reading and writing must use the same branch, or the ID is not found.
            if (DeviceInfoHelper.GetInstance.DeviceTypeValue == DeviceType.Virtual)
            {
                Preferences.Set("App_Id", id);
            }
            else
            {
                await SecureStorage.SetAsync("App_Id", id);
            }
        }

        /// <summary>
        /// Gets the unique identifier secure.
        /// </summary>
        /// <returns>The unique identifier secure.</returns>
        public async static Task<string> GetUniqueIdSecure()
        {
            if (DeviceInfoHelper.GetInstance.DeviceTypeValue == DeviceType.Virtual)
            {
                return Preferences.Get("App_Id", "");
            }
            // SecureStorage returns null when the key is absent, while the virtual-device branch
            // returns an empty string.
            return await SecureStorage.GetAsync("App_Id");
        }

        public static bool IsReqGPS()
        {
            return Preferences.Get("GPS", true);
        }
        public static void SaveIsReqGPS(bool isGPS)
        {
            Preferences.Set("GPS", isGPS);
        }

        public static int GetFPRetryCount()
        {
            return Preferences.Get("FPRetryCount", 0);
        }
        public static void SaveFPRetryCount(int count)
        {
            Preferences.Set("FPRetryCount", count);
        }

        public static double GetKeyboardHeight()
        {
            return Preferences.Get("KeyboardHeight", 0.0);
        }
        /// <summary>
        /// Heights of zero or less are ignored unless isForcibly is true. That flag is the only way
        /// to store 0.
        /// </summary>
        public static void SaveKeyboardHeight(double height, bool isForcibly = false)
        {
            if (height > 0 || isForcibly)
            {
                System.Console.WriteLine("Saving keyboard hight = " + height + " isForcibly = " + isForcibly);
                // An exact double comparison. Skipping the write when the value is unchanged
                // avoids redundant preference writes.
                if (GetKeyboardHeight() != height)
                {
                    System.Console.WriteLine("Saving keyboard");
                    Preferences.Set("KeyboardHeight", height);
                }
            }
        }

        #endregion



        /// <summary>
        /// Clears all Shared Preferences.
        /// </summary>
        public static void ClearAllSP()
        {
            // Wipes every key, including registration details, device and client IDs and retry
            // counts. Only the App_Id kept in SecureStorage on real devices survives.
            Preferences.Clear();
        }

        /// <summary>
        /// To get Device Model Id for registartion result
        /// </summary>
        public static int GetDeviceModelId()
        {
            return Preferences.Get("DeviceModelId", 0);
        }

        /// <summary>
        /// To save Device Model Id for registartion result
        /// </summary>
        public static void SaveDeviceModelId(int deviceModelId)
        {
            if (GetDeviceModelId() != deviceModelId)
            {
                Preferences.Set("DeviceModelId", deviceModelId);
            }
        }


        //Create some dynamic settings

        public static void SetSyncSchedule(int syncMinutes)
        {
            Preferences.Set(Constants.SharedPreferences.SYNC_SCHEDULE_MINUTES, syncMinutes);
        }

        public static int GetSyncSchedule()
        {
            // With no stored value this falls back to the current AppSettingsRepository setting,
            // so the result can change whenever that setting changes.
            return Preferences.Get(Constants.SharedPreferences.SYNC_SCHEDULE_MINUTES,
                AppSettingsRepository.GetInstance().SyncFreq);
        }

        public static void SetSaveLastSyncAttemptDateTime()
        {
            // Uses the current culture's DateTime format, unlike the fixed format in
            // SaveLastSyncDateTime, so parsing must use the same culture.
            var saveLastSyncDateTime = DateTime.Now.ToString();

            Preferences.Set(Constants.SharedPreferences.SYNC_SCHEDULE_ATTEMPT_DATETIME, saveLastSyncDateTime);
        }

        public static string GetSaveLastSyncAttemptDateTime()
        {
            return Preferences.Get(Constants.SharedPreferences.SYNC_SCHEDULE_ATTEMPT_DATETIME, null);
        }

        public static int GetSyncCountOutstanding()
        {
            return Preferences.Get(Constants.SharedPreferences.SYNC_COUNT_OUTSTANDING,
                AppSettingsRepository.GetInstance().SyncCountOutstanding);
        }

        public static void SaveSyncCountoutStanding(int count)
        {
            Preferences.Set(Constants.SharedPreferences.SYNC_COUNT_OUTSTANDING, count);
        }

        public static bool GetIsAttemptingSync()
        {
            // The fallback is IsSignInOut, not a sync-specific setting.
            return Preferences.Get(Constants.SharedPreferences.IS_ATTEMPTING_SYNC,
                AppSettingsRepository.GetInstance().IsSignInOut);
        }

        public static void SaveIsAttemptingSync(bool isAttemptingSync)
        {
            Preferences.Set(Constants.SharedPreferences.IS_ATTEMPTING_SYNC, isAttemptingSync);
        }
    }
}
