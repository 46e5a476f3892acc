/*
 * Wraps one encrypted SQLite database behind a lazily created singleton and exposes the app's
 * reads and writes on it. The data covers the device row and its config settings, users and their
 * tokens, time logs with GPS, facial-recognition and WBS data, per-location acknowledgements, PPE,
 * evacuations, qualifications and software version fields. The private constructor fetches the
 * encryption key, opens a SQLiteAsyncConnection and keeps the synchronous connection taken from
 * it; most methods use the async connection and a few use the synchronous one. Nearly every method
 * catches exceptions, logs them and returns a fallback value such as null, false, 0, -1 or an
 * empty collection instead of throwing. Several queries read ids that
 * SetDeviceSettingsToRepository saves to LocalPropertiesStorage, and the time-based lookups build
 * a cut-off from GetMaxWorkingHours, which also writes that value into AppSettingsRepository on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Syrovex.Database.QueryResultModels;
using Syrovex.Database.Tables;
using Syrovex.Helper;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Services;
using Syrovex.Utils;
using SQLite;
using Xamarin.Forms;

namespace Syrovex.Database
{
    /// <summary>
    /// The query methods run against the static connection fields below rather than per-object
    /// state, so every reference obtained from GetInstance shares one connection and one
    /// transaction flag for the whole process.
    /// </summary>
    public class DatabaseManager
    {
        /// <summary>
        /// Cached singleton. GetInstance fills it, and both clear methods reset it to null so that
        /// the next GetInstance call runs the constructor again, which fetches the key and opens
        /// fresh connections.
        /// </summary>
        private static DatabaseManager dbManager;
        /// <summary>
        /// Async connection used by most methods. It stays null when the constructor returns early
        /// for lack of an encryption key; calls on it then throw NullReferenceException, which the
        /// methods' general catch blocks log before returning their fallback.
        /// </summary>
        private static SQLiteAsyncConnection databaseAsync;
        /// <summary>
        /// Synchronous connection taken from the async connection at construction.
        /// GetConfigSettingValuePairs, UpdateConfigSettingInDeviceTable, IsAdminPasswordCorrect and
        /// GetAllTimeLogsForReset query through it without awaiting.
        /// </summary>
        private static SQLiteConnection database = null;
        /// <summary>
        /// Static flag shared by the three transaction methods. Commit and rollback act only while
        /// it is true and clear it afterwards, so a second commit, or a rollback after a commit,
        /// does nothing.
        /// </summary>
        private static bool isBeginTransaction;

        /// <summary>
        /// Creates the instance on the first call. The constructor opens the database, so the first
        /// caller also waits for key retrieval and connection setup. The instance is cached even
        /// when the constructor returned early without a key, so later calls get a manager whose
        /// connections stay null until one of the clear methods runs.
        /// </summary>
        public static DatabaseManager GetInstance()
        {
            if (dbManager == null)
            {
                dbManager = new DatabaseManager();
            }

            return dbManager;
        }

        /// <summary>
        /// Returns the current static connection, not a copy held by this object, so after a clear
        /// it returns null until GetInstance builds a new manager.
        /// </summary>
        public SQLiteAsyncConnection GetSQLiteAsyncConnection { get { return databaseAsync; } }

        /// <summary>
        /// Same as the async property: returns whatever the static field holds at the moment of the
        /// call, null after a clear.
        /// </summary>
        public SQLiteConnection GetSQLiteConnection { get { return database; } }

        /**
         * \brief functionality to clear instance
         * 
         * \param void
         * 
         * \return void
         * */
        internal void ClearInstance()
        {
            // Acts only when an instance exists. It drops the references to both connections
            // without closing them, and the next GetInstance call opens new connections through
            // the constructor.
            if (dbManager != null)
            {
                databaseAsync = null;
                database = null;
                dbManager = null;
            }
        }

        /**
        * \brief functionality to clear instance and close database in IOS
        * This is firefix for XF 2.5 and IOS 14.
        * IOS 14 needs database to be closed whereas other OS/Platforms dont need it.
        * Closing database in other OS/Platform causes issues
        * 
        * \param void
        * 
        * \return void
        * */
        internal void ClearInstanceForIOS()
        {
            // Unlike ClearInstance, this closes both connections before dropping them and also
            // resets SyncLogsTableManager's instance. The steps run in order, so if closing the
            // synchronous connection throws, that field and dbManager keep their values while
            // databaseAsync is already null; the exception is logged and not rethrown.
            try
            {
                if (dbManager != null)
                {
                    databaseAsync.CloseAsync();
                    databaseAsync = null;
                    database.Close();
                    database = null;
                    dbManager = null;
                    SyncLogsTableManager.GetInstance().ClearInstance();
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /**
         * \brief To begin database transaction
         * 
         * \param void
         * 
         * \return void
         */
        public void SetBeginTransaction()
        {
            // The flag is set before the transaction is opened on the connection obtained from the
            // async connection. Commit and rollback reach the transaction through the same
            // GetConnection call and do nothing unless this method ran first.
            isBeginTransaction = true;
            databaseAsync.GetConnection().BeginTransaction();
        }

        /**
         * \brief To commit database transaction
         * 
         * \param void
         * 
         * \return void
         */
        public void SetCommitTransaction()
        {
            // Commits only when SetBeginTransaction set the flag. The flag is cleared after Commit
            // returns, so if Commit throws the flag stays set and a later rollback still runs.
            if (isBeginTransaction)
            {
                databaseAsync.GetConnection().Commit();
                isBeginTransaction = false;
            }
        }

        /**
         * \brief To rollback database transaction
         * 
         * \param void
         * 
         * \return void
         */
        public void SetRollbackTransaction()
        {
            // Mirror of commit: ignored when no transaction was begun through this class, and the
            // flag is cleared only after the rollback call returns.
            if (isBeginTransaction)
            {
                databaseAsync.GetConnection().Rollback();
                isBeginTransaction = false;
            }
        }

        /**
         * \brief functionality to get the encryption key
         * 
         * \return void
         * */
        private void GetEncryptionKey()
        {
            // Blocks the calling thread until the async key lookup finishes, because a constructor
            // cannot await. The key is stored on App, where the constructor checks it and passes
            // it into the connection options.
            App.DatabaseEncrptionKey = AESCrypt.GetEncryptionKey().GetAwaiter().GetResult();
        }

        /**
         * \brief functionality to create database connection
         * 
         * \param void
         * 
         * \return void
         * */
        private DatabaseManager()
        {
            //initially get the encryptiom key
            GetEncryptionKey();

            // The platform service is asked for the path only while App.DatabasePath is still null
            // or empty; the connection options below read App.DatabasePath after this call.
            if (string.IsNullOrEmpty(App.DatabasePath))
            {
                DependencyService.Get<ISQLDatabaseService>().GetDatabasePath();
            }

            // Without a key the constructor returns before any connection is created, leaving
            // databaseAsync and database null for this instance.
            if (string.IsNullOrEmpty(App.DatabaseEncrptionKey))
            {
                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> Error: database encryption key found null");
                return;
            }

            // Marks in the local log that a key was obtained and the connection is about to be
            // opened, which separates this case from the early-return case above.
            LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> Inside DatabaseManager ");

            // Opens read-write and creates the file if it is missing. FullMutex puts SQLite in
            // serialized mode, so one connection can be used from several threads. The third
            // argument selects tick storage for DateTime values, the key is passed as the database
            // key, the three nulls leave the pre-key action, post-key action and VFS at their
            // defaults, the format string is the text form for date-times, and the final true
            // stores TimeSpan values as ticks.
            var options = new SQLiteConnectionString(App.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                true, App.DatabaseEncrptionKey, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", true);

            // set the database manager
            databaseAsync = new SQLiteAsyncConnection(options);

            // Taken from the async connection, so the synchronous field uses the same path, flags
            // and key as the async one.
            database = databaseAsync.GetConnection();
        }

        /**
        * \brief functionality to get all the operative in the database where their logout time is null,
        * or where their logout time is less than current date time - max working hours
        * 
        * \param string searchStr operative name
        * \param int zoneId 
        * 
        * \return List<OperativeDetailModel> List of OperativeDetailModel
        * */
        internal async Task<ObservableCollection<OperativeDetailModel>> GetSignedInUsers(string searchStr, int zoneId)
        {
            // The cut-off passed to the query builder comes from AppDateTime and the maximum
            // working hours, which is 14 unless the location's auto_signout_hours gives another
            // non-zero value.
            var maxWorkingHours = await GetMaxWorkingHours();
            var logOffTimeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);
            ObservableCollection<OperativeDetailModel> signInObservableList = new ObservableCollection<OperativeDetailModel>();
            List<OperativeDetailModel> signInUserArrayList = new List<OperativeDetailModel>();
            string query = QueryConstants.SignedInUsersQuery(searchStr, logOffTimeOut, zoneId);
            try
            {
                // A failing query leaves the empty list created above in place, so callers get an
                // empty collection rather than null.
                signInUserArrayList = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // The collection is rebuilt from the list only when rows came back; otherwise the
            // empty one created at the start is returned.
            if (signInUserArrayList.Count > 0)
            {
                signInObservableList = new ObservableCollection<OperativeDetailModel>(signInUserArrayList);
            }

            return signInObservableList;
        }

        /**
        * \brief get total count of sign in user for a particular log off date and time
        * \returns count of total sign in users
        * */
        internal async Task<int> GetAllSignedInUsersCount()
        {
            // Stays 0 when the query fails or returns no row; otherwise the first row's Count
            // column carries the total.
            int count = 0;
            List<TotalCountQueryResult> result = new List<TotalCountQueryResult>();

            string query = QueryConstants.AllSignedInUsersCountQuery();

            try
            {
                result = await databaseAsync.QueryAsync<TotalCountQueryResult>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // The null check covers a query that returns no list object; an empty list also leaves
            // the count at 0.
            if (result != null && result.Count > 0)
            {
                count = result[0].Count;
            }

            return count;
        }

        /**
        * \brief To rebuild and get supplier list
        * 
        * \param void
        * 
        * \return List<SupplierModel>
        */
        internal async Task<List<SupplierModel>> GetSupplierList()
        {
            // Starts empty so that a failing first query still returns an empty list rather than
            // null.
            List<SupplierModel> supplierSearchResult = new List<SupplierModel>();

            // Suppliers of the device's own client: the join on the same client_id keeps only that
            // client's suppliers, only active ones are kept, and they are sorted by supplier_name.
            string queryMC =
                "SELECT S.supplier_id, S.client_id, S.is_active, S.supplier_name " +
                "FROM tblSuppliers AS S " +
                " JOIN tblDevices AS D ON D.client_id = S.client_id " +
                "WHERE S.is_active = 1 " +
                " ORDER BY S.supplier_name";

            // Other active clients offered as pseudo-suppliers. supplier_id is the constant '-1'
            // and the name gets the suffix ' (DIR)'. The != join repeats a client once for each
            // device row with a different client_id, so with a single device row each other client
            // appears once and the device's own client is left out.
            string queryDIR =
             "SELECT '-1' AS supplier_id, C.client_id, C.is_active, C.client_name || ' (DIR)' AS supplier_name " +
             "FROM tblClients AS C " +
             " JOIN tblDevices AS D ON D.client_id != C.client_id " +
             "WHERE C.is_active = 1 " +
             " ORDER BY C.client_name";

            try
            {
                // The lists are concatenated with suppliers first and clients second, each sorted
                // only within itself. If the second query throws, the first query's rows are still
                // returned, because the exception is raised before AddRange runs.
                supplierSearchResult = await databaseAsync.QueryAsync<SupplierModel>(queryMC);
                supplierSearchResult.AddRange(await databaseAsync.QueryAsync<SupplierModel>(queryDIR));
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return supplierSearchResult;
        }

        /**
         * \brief functionality to get operative type List
         * 
         * \param string searchString operative type name
         * 
         * \return ObservableCollection<NameIdModel>
         */
        internal async Task<ObservableCollection<NameIdModel>> GetOperativeTypeList(string searchString)
        {
            List<NameIdModel> operativeTypeSearchResult = new List<NameIdModel>();

            // QueryConstants builds the statement from the search string; the filtering and
            // ordering rules are in the text it returns.
            string query = QueryConstants.GetOperativeTypeQuery(searchString);

            try
            {
                operativeTypeSearchResult = await databaseAsync.QueryAsync<NameIdModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // Wraps the list for UI binding; after a failure it wraps the empty list created at
            // the start, so the result is never null.
            return new ObservableCollection<NameIdModel>(operativeTypeSearchResult);
        }

        /**
         * \brief functionality to get operative Trade Type list
         * 
         * \param string searchString trade name
         * \return ObservableCollection<NameIdModel>
         */
        internal async Task<ObservableCollection<NameIdModel>> GetOperativeTradeTypeList(string searchString)
        {
            List<NameIdModel> operativeTradeTypeSearchResult = new List<NameIdModel>();

            // The trade query is built the same way as the operative-type query and is also
            // returned as an empty collection on failure.
            string query = QueryConstants.GetOperativeTradeTypeQuery(searchString);
            try
            {
                operativeTradeTypeSearchResult = await databaseAsync.QueryAsync<NameIdModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return new ObservableCollection<NameIdModel>(operativeTradeTypeSearchResult);
        }

        /// <summary>
        /// Lists active evacuation types of the device's client. The inner join with tblDevices
        /// drops types of other clients, and the rows are ordered by evac_type_name. A failing
        /// query gives an empty collection.
        /// </summary>
        internal async Task<ObservableCollection<EvacuationTypesTable>> GetEvacuationTypeList()
        {
            List<EvacuationTypesTable> evacuationTypeSearchResult = new List<EvacuationTypesTable>();

            string query = "SELECT * FROM tblEvacuationTypes AS ET " +
                "INNER JOIN tblDevices AS D ON D.client_id = ET.client_id " +
                " WHERE ET.is_active = 1 ORDER BY evac_type_name";
            try
            {
                evacuationTypeSearchResult = await databaseAsync.QueryAsync<EvacuationTypesTable>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return new ObservableCollection<EvacuationTypesTable>(evacuationTypeSearchResult);
        }

        /**
         * \brief functionality to get signed in users list
         * 
         * \param string data searchable string
         * \param bool isPin
         * 
         * \return ObservableCollection<OperativeDetailModel>
         */
        internal async Task<ObservableCollection<OperativeDetailModel>> GetManualSignInList(string data, bool isPin)
        {
            // Builds the same working-hours cut-off as the other operative lookups and passes it
            // with the search data to the sign-in list query builder.
            int maxWorkingHours = await GetMaxWorkingHours();
            string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);
            List<OperativeDetailModel> recentSignOutArrayList = new List<OperativeDetailModel>();

            string query = QueryConstants.GetUserSignInListQuery(data, timeOut);

            try
            {
                recentSignOutArrayList = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            // An empty collection can mean either no match or a failed query; the two cases are
            // not told apart in the return value.
            return new ObservableCollection<OperativeDetailModel>(recentSignOutArrayList);
        }

        /**
         * \brief functionality to get sign out operative list
         * 
         * \param string data searchable string
         * \param bool isPin
         * 
         * \return ObservableCollection<OperativeDetailModel>
         */
        internal async Task<ObservableCollection<OperativeDetailModel>> GetManualSignOutList(string data, bool isPin)
        {
            // Same cut-off computation as the sign-in list, but the query comes from the sign-out
            // list builder.
            int maxWorkingHours = await GetMaxWorkingHours();
            string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);
            List<OperativeDetailModel> recentSignOutArrayList = new List<OperativeDetailModel>();

            string query = QueryConstants.GetUserSignOutListQuery(data, timeOut);

            try
            {
                recentSignOutArrayList = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return new ObservableCollection<OperativeDetailModel>(recentSignOutArrayList);
        }

        /**
        * \brief function to get single user credentaisl three time consecutive failure
        * 
        * \param string pin
        * 
        * \return List<OperativeDetailModel> model
        * */
        internal async Task<ObservableCollection<OperativeDetailModel>> GetManualUserByPin(string pin)
        {
            // Pin lookups use the same cut-off as the name searches. The pin is built into the
            // query text by QueryConstants rather than bound as a parameter here.
            int maxWorkingHours = await GetMaxWorkingHours();
            string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);

            List<OperativeDetailModel> recentSignOutArrayList = new List<OperativeDetailModel>();

            string query = QueryConstants.GetUserQueryUsingPin(pin, timeOut);

            try
            {
                recentSignOutArrayList = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return new ObservableCollection<OperativeDetailModel>(recentSignOutArrayList);
        }

        /// <summary>
        /// Returns the first row from GetAllDeviceModel. The result is null when the table is
        /// empty, the query failed, or GetAllDeviceModel returned null, so callers check for null
        /// before using the device.
        /// </summary>
        public async Task<DeviceModel> GetDeviceModel()
        {
            try
            {
                List<DeviceModel> deviceModels = await GetAllDeviceModel();

                if (deviceModels != null && deviceModels.Count > 0)
                {
                    return deviceModels[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        public async Task<AmazonCredentials> GetAmazonCredentials()
        {
            try
            {
                // The statement text comes from QueryConstants and takes no parameters.
                string query = QueryConstants.GetAmazonCredentialsQuery();

                List<AmazonCredentials> credentials = await databaseAsync.QueryAsync<AmazonCredentials>(query);

                // Returns the first credentials row. An empty list makes the index throw
                // ArgumentOutOfRangeException, which the general catch logs before null is
                // returned.
                if (credentials != null && credentials[0] != null)
                {
                    return credentials[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Reads device_model_id aliased as ID so that it maps onto IDQueryResult.
        /// </summary>
        public async Task<int> GetDeviceModelId(int deviceId)
        {
            try
            {
                string query = "SELECT device_model_id as ID FROM tblDevices WHERE device_id = ?";

                List<IDQueryResult> deviceModelId = await databaseAsync.QueryAsync<IDQueryResult>(query, deviceId);

                // 0 is returned both when no device has the id and when the query fails.
                if (deviceModelId != null && deviceModelId.Count > 0)
                {
                    return deviceModelId[0].ID;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return 0;
        }

        public async Task<bool> UpdateDeviceModelId(int updatedModelId, int deviceId)
        {
            try
            {
                string query = "UPDATE tblDevices SET device_model_id = ? WHERE device_id = ?";

                // Values are bound in placeholder order: the new model id first, then the device
                // id in the WHERE clause.
                int result = await databaseAsync.ExecuteAsync(query, updatedModelId, deviceId);

                // The outcome is written to the local log before it is returned, so a failed
                // update can be traced there; an exception skips the log line and returns false.
                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> Is device model id updated = " + (result > 0));
                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
          * \brief functionality to get device model
          * \return List<DeviceModel>
          */
        private async Task<List<DeviceModel>> GetAllDeviceModel()
        {
            try
            {
                // The statement is a shared constant from QueryConstants and takes no parameters.
                string query = QueryConstants.DeviceQueries.getDeviceTableWithGlobalSetting;

                List<DeviceModel> deviceModels = await databaseAsync.QueryAsync<DeviceModel>(query);

                return deviceModels;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (ArgumentNullException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            // null on any exception, which GetDeviceModel checks for before indexing.
            return null;
        }


        /**
         * This method is called from IDF Registrationin Mobile phone
         * 
         * \param string pin
         * 
         * \return bool
         */
        internal async Task<bool> IsAdminPasswordCorrect(string pin)
        {
            try
            {
                List<DeviceModel> deviceModels = new List<DeviceModel>();

                List<SQLiteConnection.ColumnInfo> result = database.GetTableInfo("tblDevices");
                SQLiteConnection.ColumnInfo checkIfEncryptedPinColumnExist = result.Where(x => x.Name.Contains("pin_encrypt")).FirstOrDefault();

                if (checkIfEncryptedPinColumnExist != null)
                {
                    string query = "SELECT * FROM tblDevices WHERE pin_encrypt = ?";
                    // The pin is encrypted with Constants.SECRET_KEY and compared to the stored
                    // value by equality, so a match requires the encryption to produce exactly the
                    // text stored in pin_encrypt.
                    string encryptedKey = AESCrypt.Encrypt(pin, Constants.SECRET_KEY);

                    deviceModels = await databaseAsync.QueryAsync<DeviceModel>(query, encryptedKey);

                }

                //for unlock if fail to get res from server
                if (deviceModels.Count == 0)
                {
                    // Runs when the encrypted lookup found nothing or was skipped; the plain pin
                    // column is compared to the pin exactly as given.
                    string query = "SELECT * FROM tblDevices WHERE pin = ?";
                    deviceModels = await databaseAsync.QueryAsync<DeviceModel>(query, pin);
                }

                // Any matching device row makes the pin correct; no match and any exception both
                // end in false.
                if (deviceModels.Count > 0) return true;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
         * \brief functionality to update appversiton in device table
         * \param string APP Version
         * \param DeviceModel of the device to update
         * \return bool
         */
        internal async Task<bool> UpdateAppVersionInDevice(string appVersion, DeviceModel device)
        {
            // result stays 0 unless an update runs, so every path without a write returns false: a
            // null appVersion, an unchanged version, or an upgrade in progress whose remote
            // command could not be updated.
            int result = 0;
            try
            {
                if (appVersion != null)
                {
                    if (device == null)
                        device = await GetDeviceModel();

                    // The comparison is exact and case-sensitive; any difference in the version
                    // string counts as a change.
                    if (!appVersion.Equals(device.software_version))
                    {
                        // While an upgrade is flagged as in progress, the version is written only
                        // on a connected device and only after the remote command update returns
                        // true. The flag is cleared before the version write, so it stays cleared
                        // even if that write then changes no row.
                        if (LocalPropertiesStorage.IsUpgradeInProgress())
                        {
                            if (DeviceInfoHelper.GetInstance.IsDeviceConnected)
                            {
                                IRestService restService = new RestService();
                                bool isUpdatedCmd = await restService.UpdateRemoteCmd();
                                if (isUpdatedCmd)
                                {
                                    LocalPropertiesStorage.SaveIsUpgradeInProgress(false);
                                    LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> UpgradeInProgress flag set to false");
                                    // With no WHERE clause this writes software_version on every
                                    // tblDevices row, and result counts all rows changed.
                                    string query = "UPDATE tblDevices SET software_version = ? ";
                                    result = await databaseAsync.ExecuteAsync(query, appVersion);

                                    LocalPropertiesStorage.WriteInLocalLog("Update App version " + appVersion + " in Device Table is " + result.ToString());
                                }
                            }
                        }
                        else
                        {
                            // Outside an upgrade the version is written straight away, on every
                            // tblDevices row.
                            string query = "UPDATE tblDevices SET software_version = ? ";
                            result = await databaseAsync.ExecuteAsync(query, appVersion);

                            LocalPropertiesStorage.WriteInLocalLog("Update App version " + appVersion + " in Device Table is " + result.ToString());

                        }

                        // Marks the database as changed only when a row was actually updated.
                        if (result > 0)
                        {
                            LocalPropertiesStorage.SaveIsDBHasChanges(true);
                        }
                    }

                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return result > 0;
        }

        /**
         * \brief functionality to update OS in device table
         * \param string found from device info os color=red;screen_resolution=250;camera_quality=red
         * \param DeviceModel of the device to update
         * \return bool
         */
        internal async Task<bool> UpdateOSInDevice(string osVersion, string hardware, DeviceModel deviceModel)
        {
            try
            {
                // The new value has the form OS=<version>;HW=<hardware>; and is written only when
                // the stored value differs. Example: stored 'OS=13;HW=A;' with osVersion '14' and
                // hardware 'A' sets isNeedUpdate through the os case, and the whole string
                // 'OS=14;HW=A;' replaces the stored one.
                bool isNeedUpdate = false;
                string data = "OS=" + osVersion + ";HW=" + hardware + ";";

                // A missing device argument is replaced by the first device row; when that is also
                // null nothing is written and false is returned.
                if (deviceModel == null)
                    deviceModel = await GetDeviceModel();

                if (deviceModel != null)
                {
                    string osValue = deviceModel.os;
                    // An empty or null stored value forces an update. Otherwise each entry is
                    // checked by its lower-cased key, and a stored value with neither an os nor an
                    // hw key causes no update.
                    if (!string.IsNullOrEmpty(osValue))
                    {
                        string[] oss = osValue.Split(';');
                        for (int i = 0; i < oss.Length; i++)
                        {
                            // Entries without '=' are skipped, including the empty piece after a
                            // trailing ';'. Every entry that is checked contains '=', so its split
                            // has a value at index 1.
                            if (oss[i].Contains("="))
                            {
                                string[] keyValue = oss[i].Split('=');
                                switch (keyValue[0].ToLower())
                                {
                                    case "os":
                                        // Exact, case-sensitive comparison of the value. A null
                                        // osVersion reaching this case throws, and the method
                                        // returns false after logging.
                                        if (!osVersion.Equals(keyValue[1]))
                                        {
                                            isNeedUpdate = true;
                                        }
                                        break;
                                    case "hw":
                                        // Same rule for hardware: any difference in the stored HW
                                        // value triggers the rewrite of the whole string.
                                        if (!hardware.Equals(keyValue[1]))
                                            isNeedUpdate = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    else
                        isNeedUpdate = true;

                    if (isNeedUpdate)
                    {
                        // With no WHERE clause every tblDevices row receives the new os value; the
                        // result reports whether any row changed.
                        string query = "UPDATE tblDevices SET os = ? ";
                        int result = await databaseAsync.ExecuteAsync(query, data);

                        return result > 0;
                    }
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (IndexOutOfRangeException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }


        /// <summary>
        /// Loads the first device row unless one is passed, and copies its ids, sync frequency and
        /// parsed config_settings into AppSettingsRepository and LocalPropertiesStorage. It returns
        /// false only when an exception escapes the outer try; a missing device row still returns
        /// true after the manufacturer check at the end.
        /// </summary>
        internal async Task<bool> SetDeviceSettingsToRepository(DeviceModel deviceModel = null)
        {
            try
            {
                if (deviceModel == null)
                    deviceModel = await GetDeviceModel();

                if (deviceModel != null)
                {
                    // Defaults are restored first, so a key missing from config_settings keeps its
                    // default rather than a value left over from an earlier load.
                    AppSettingsRepository.GetInstance().SetDefault();

                    // Written before the config loop so that a reqgps entry can overwrite it.
                    LocalPropertiesStorage.SaveIsReqGPS(true); //because default value of req gps is true

                    // The device id saved here is read back by GetVerficationServerURLAndAPIKey
                    // and GetUserTokensModel. The client id on the next line is read by
                    // GetGlobalConfigSettings, GetAllAddresCountries and GetClientCreditLimits, so
                    // those methods depend on this one having run first.
                    LocalPropertiesStorage.SaveDeviceId(deviceModel.device_id);
                    LocalPropertiesStorage.SaveClientId(deviceModel.client_id);
                    LocalPropertiesStorage.SaveDeviceIsActive(deviceModel.is_active);
                    AppSettingsRepository.GetInstance().DeviceID = deviceModel.device_id;

                    AppSettingsRepository.GetInstance().SyncFreq = deviceModel.sync_freq;


                    // GetMaxWorkingHours already assigns MaximumWorkingHours itself; this
                    // assignment stores the same value again.
                    AppSettingsRepository.GetInstance().MaximumWorkingHours = await GetMaxWorkingHours();

                    // The device model id saved here is the second filter in
                    // GetGlobalConfigSettings.
                    LocalPropertiesStorage.SaveDeviceModelId(deviceModel.device_model_id);

                    // Set sync period
                    LocalPropertiesStorage.SetSyncSchedule(deviceModel.sync_freq);

                    // config_settings is a ';'-separated list of key=value entries. Keys are
                    // matched after ToLower, values are parsed as given. Example:
                    // 'FD=2;pv=1;reqgps=0' sets NumberOfFaceDetection to 2, Preview to 1 and
                    // IsGpsRequired to false, and saves false for ReqGPS.
                    string config = deviceModel.config_settings;
                    if (!string.IsNullOrEmpty(config))
                    {
                        string[] configEntries = config.Split(';');
                        foreach (string data in configEntries)
                        {
                            // Each entry has its own try, so one bad entry, such as one without
                            // '=' or with a non-numeric value like 'pv=yes', is logged to both
                            // logs and skipped, and the remaining entries are still applied.
                            try
                            {
                                if (!string.IsNullOrEmpty(data))
                                {
                                    // A value that itself contains '=' keeps only the part before
                                    // the next '='. Unknown keys fall to the default case and are
                                    // ignored.
                                    string[] keyValue = data.Split('=');
                                    switch (keyValue[0].ToLower())
                                    {
                                        case "fd":
                                            AppSettingsRepository.GetInstance().NumberOfFaceDetection = int.Parse(keyValue[1]);
                                            break;
                                        case "photocapture":
                                            AppSettingsRepository.GetInstance().PhotoCapture = int.Parse(keyValue[1]);
                                            break;
                                        case "pv":
                                            AppSettingsRepository.GetInstance().Preview = int.Parse(keyValue[1]);
                                            break;
                                        case "singleusermode":
                                            AppSettingsRepository.GetInstance().IsSingleUserMode = int.Parse(keyValue[1]);
                                            break;
                                        case "is_confirm_ppe_daily":
                                            // Flags encoded as integers become true only for
                                            // exactly 1; 0, 2 or any other number gives false. The
                                            // same rule applies to every '== 1' case below.
                                            AppSettingsRepository.GetInstance().IsConfirmPPEDaily = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "pushkittoken":
                                            // The only string-valued setting: the text after '='
                                            // is stored as it appears.
                                            AppSettingsRepository.GetInstance().PushKitToken = keyValue[1];
                                            break;
                                        case "reqgps":
                                            AppSettingsRepository.GetInstance().IsGpsRequired = int.Parse(keyValue[1]) == 1;
                                            // Keeps the persisted ReqGPS in step with the parsed
                                            // flag, replacing the true written before the loop.
                                            LocalPropertiesStorage.SaveIsReqGPS(AppSettingsRepository.GetInstance().IsGpsRequired);
                                            break;
                                        case "fsr":
                                            AppSettingsRepository.GetInstance().MaximumStoredFingerprints = int.Parse(keyValue[1]);
                                            break;
                                        case "rebuildfingerprintsensor":
                                            AppSettingsRepository.GetInstance().RebuildFingerPrintSensor = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "locationonlyfingerprints":
                                            AppSettingsRepository.GetInstance().LocationOnlyFingerprints = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "capturewbs":
                                            AppSettingsRepository.GetInstance().CaptureWBS = int.Parse(keyValue[1]);
                                            break;
                                        case "manualsignin":
                                            AppSettingsRepository.GetInstance().ManualSignin = int.Parse(keyValue[1]);
                                            break;
                                        case "operativedetails":
                                            AppSettingsRepository.GetInstance().OperativeDetails = int.Parse(keyValue[1]);
                                            break;
                                        case "hs":
                                            AppSettingsRepository.GetInstance().ShouldConfirmHealthAndSafety = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "pe":
                                            AppSettingsRepository.GetInstance().ShouldConfirmPPE = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "adminpinlocked":
                                            AppSettingsRepository.GetInstance().AdminPinLocked = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "adminautounlock":
                                            // Accepts fractional values and rounds up: '2.3'
                                            // becomes 3, while '2' stays 2.
                                            AppSettingsRepository.GetInstance().AdminAutoUnlockDelay = (int)Math.Ceiling(float.Parse(keyValue[1]));
                                            break;
                                        case "cscs":
                                            AppSettingsRepository.GetInstance().CSCSSettings = int.Parse(keyValue[1]);
                                            break;
                                        case "showsigninoperatives":
                                            AppSettingsRepository.GetInstance().ShowSigninOperatives = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "orientation":
                                            AppSettingsRepository.GetInstance().Orientation = int.Parse(keyValue[1]);
                                            break;
                                        case "userenrolment":
                                            AppSettingsRepository.GetInstance().UserEnrolment = int.Parse(keyValue[1]);
                                            break;
                                        case "capturewbstype":
                                            AppSettingsRepository.GetInstance().CaptureWBSType = int.Parse(keyValue[1]);
                                            break;
                                        case "multiprojectsignin":
                                            AppSettingsRepository.GetInstance().MultiProjectSignIn = int.Parse(keyValue[1]);
                                            break;
                                        case "failedidlogging":
                                            AppSettingsRepository.GetInstance().FailedIdLogging = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "adminpin4failedidlog":
                                            AppSettingsRepository.GetInstance().AdminPIN4FailedIdLog = int.Parse(keyValue[1]) == 1;
                                            break;
                                        // For the ability to edit a user, the device must also have the device setting 'Allow User Edit' (allowuseredit) enabled.
                                        case "allowuseredit":
                                            AppSettingsRepository.GetInstance().AllowUserEdit = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "checkqualifications":
                                            AppSettingsRepository.GetInstance().CheckQualifications = int.Parse(keyValue[1]);
                                            break;
                                        case "showvehiclereg":
                                            AppSettingsRepository.GetInstance().ShowVehicleReg = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "resizeprofileimage":
                                            AppSettingsRepository.GetInstance().ResizeProfileImage = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "resizetimelogimage":
                                            AppSettingsRepository.GetInstance().ResizeTimelogImage = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "resizeprofileimagewh":
                                            AppSettingsRepository.GetInstance().ResizeProfileImageWidthHeight = int.Parse(keyValue[1]);
                                            break;
                                        case "resizetimelogimagewh":
                                            AppSettingsRepository.GetInstance().ResizeTimelogImageWidthHeight = int.Parse(keyValue[1]);
                                            break;
                                        case "resizeprofileimagequality":
                                            AppSettingsRepository.GetInstance().ResizeProfileImageQuality = int.Parse(keyValue[1]);
                                            break;
                                        case "resizetimelogimagequality":
                                            AppSettingsRepository.GetInstance().ResizeTimelogImageQuality = int.Parse(keyValue[1]);
                                            break;
                                        case "biometricfacialrecognition":
                                            AppSettingsRepository.GetInstance().IsFacialRecognition = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "checkqualificationsincludingarchived":
                                            AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "checkqualificationsnonarchived":
                                            AppSettingsRepository.GetInstance().CheckQualificationsNonArchived = int.Parse(keyValue[1]);
                                            break;
                                        case "allowuserwithpendinginduction":
                                            AppSettingsRepository.GetInstance().IsAllowPendingOliUser = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "pinhomescreenbuttonenabled":
                                            AppSettingsRepository.GetInstance().PINHomeScreenButtonEnabled = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "synctimeout":
                                            // Minutes are converted to milliseconds:
                                            // 'synctimeout=5' stores 5 ×
                                            // Constants.MILLISECOND_PER_MINUTE. The log line
                                            // parses the value again to record the minutes as
                                            // given.
                                            AppSettingsRepository.GetInstance().SyncTimerTimeout = int.Parse(keyValue[1]) * Constants.MILLISECOND_PER_MINUTE;
                                            LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> SyncTimerTimeout =" + (int.Parse(keyValue[1])).ToString());
                                            break;
                                        case "facerecognitiondelay":
                                            AppSettingsRepository.GetInstance().FaceRecognitionDelay = int.Parse(keyValue[1]);
                                            break;
                                        case "countdownenrol":
                                            AppSettingsRepository.GetInstance().CountdownEnabledForEnrolment = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "countdownsigninout":
                                            AppSettingsRepository.GetInstance().CountdownEnabledForSignInOut = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "cscsapicheck":
                                            AppSettingsRepository.GetInstance().IsCSCSOnlineSyncEnabled = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "drawcscscard":
                                            AppSettingsRepository.GetInstance().ShouldDrawCSCSCard = int.Parse(keyValue[1]) == 1;
                                            break;
                                        case "autosyncaftersigninout":
                                            AppSettingsRepository.GetInstance().AutoSyncAfterSignInOut = int.Parse(keyValue[1]) == 1;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The raw entry text is logged together with the message and stack
                                // trace, so the failing key and value can be found in the local
                                // log.
                                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> SetDeviceSettingsToRepository -> Failed to parse device config setting key:value = " + data + " " + e.Message + " - " + e.StackTrace);
                                Logging.LogException(e);
                            }

                        }
                    }
                }


                // Runs after the config loop, whether or not a device row was found. For a
                // manufacturer name containing the literal above and an OS major version below 9,
                // any fd value is replaced with 0. A null manufacturer string throws here, and the
                // method returns false.
                if (DeviceInfoHelper.GetInstance.DeviceManufacturer.ToLower().Contains("samsung"))
                {
                    if (DeviceInfoHelper.GetInstance.DeviceOSVersion.Major < 9)
                    {
                        AppSettingsRepository.GetInstance().NumberOfFaceDetection = 0;
                    }
                }
            }
            catch (NullReferenceException e)
            {
                //structure change, blank database, no device, returns null
                Logging.LogException(e);
                return false;
            }
            catch (Exception e)
            {
                //structure change,blank database, no device, returns null
                Logging.LogException(e);
                return false;
            }
            return true;
        }

        /**
        * \brief To get key value pairs of both Global and Local device config setting
        * if two keys with same name found from global and local it takes the Global settings value
        * For e.g 
        * Global - fd=1;pv=1;nonGlobalKey="22"
        * Local - fd=0
        * Output -  {{"fd","1"},{"pv","1"},{"nonGlobalKey","22"}}
        * \param void
        * \return Dictionary<string,string>
        */
        internal async Task<Dictionary<string, string>> GetConfigSettingValuePairsAsync()
        {
            // Stays empty when the query throws. When no row is found, CommonUtil receives the
            // empty string set below and its output for that input is returned.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            try
            {
                string configSettingStr = "";

                string query = QueryConstants.DeviceQueries.getGlobalAndLocalConfigDeviceSetting;
                // Only the first row's config_settings is used; how global and local values are
                // combined is decided by the query text held in QueryConstants.
                List<ConfigSettingsQueryResult> queryResults = await databaseAsync.QueryAsync<ConfigSettingsQueryResult>(query);
                if (queryResults != null && queryResults.Count > 0)
                {
                    configSettingStr = queryResults[0].config_settings;
                }

                keyValues = CommonUtil.ConfigStringToDictionary(configSettingStr);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (IndexOutOfRangeException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return keyValues;
        }

        /**
        * \brief To get key value pairs of both Global and Local device config setting
        * if two keys with same name found from global and local it takes the Global settings value
        * For e.g 
        * Global - fd=1;pv=1;nonGlobalKey="22"
        * Local - fd=0
        * Output -  {{"fd","1"},{"pv","1"},{"nonGlobalKey","22"}}
        * \param void
        * \return Dictionary<string,string>
        */
        internal Dictionary<string, string> GetConfigSettingValuePairs()
        {
            // Synchronous form of GetConfigSettingValuePairsAsync: the same query and parsing, run
            // on the synchronous connection so it can be called without awaiting.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            try
            {
                string configSettingStr = "";

                string query = QueryConstants.DeviceQueries.getGlobalAndLocalConfigDeviceSetting;
                List<ConfigSettingsQueryResult> queryResults = database.Query<ConfigSettingsQueryResult>(query);
                if (queryResults != null && queryResults.Count > 0)
                {
                    configSettingStr = queryResults[0].config_settings;
                }

                keyValues = CommonUtil.ConfigStringToDictionary(configSettingStr);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (IndexOutOfRangeException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return keyValues;
        }

        /**
        * \brief get global device setting key-value pairs
        * 
        * \return Dictionary<string, string>
        * 
        * */
        internal async Task<Dictionary<string, string>> GetGlobalConfigSettingValuePairs()
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            try
            {
                // An empty string from GetGlobalConfigSettings, returned for no row or a failure,
                // leaves the dictionary empty.
                string globalSettings = await GetGlobalConfigSettings();

                if (!string.IsNullOrEmpty(globalSettings))
                {
                    string[] configEntries = globalSettings.Split(';');

                    foreach (string data in configEntries)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(data))
                            {
                                // Only entries that split into exactly two parts are kept, so
                                // 'a=b=c' and entries without '=' are dropped. Keys keep their
                                // case, and a repeated key keeps its last value: 'fd=1;pv=2;fd=3'
                                // gives {fd: 3, pv: 2}.
                                string[] keyValue = data.Split('=');
                                if (keyValue.Length == 2)
                                {
                                    if (keyValues.ContainsKey(keyValue[0]))
                                    {
                                        keyValues[keyValue[0]] = keyValue[1];
                                    }
                                    else
                                    {
                                        keyValues.Add(keyValue[0], keyValue[1]);
                                    }
                                }
                            }
                        }
                        catch (SQLiteException e)
                        {
                            Logging.LogException(e);
                        }
                        catch (Exception e)
                        {
                            Logging.LogException(e);
                        }

                    }

                }
            }
            catch (SQLiteException e)
            {
                Logging.LogException(e);
            }
            catch (IndexOutOfRangeException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return keyValues;
        }

        /**
        * \brief To update the device config setting.
        * 
        * Updates the config setting in the database if there is any change in old value with the new value,
        * and reloads the device settings into the repository when requested.
        * 
        * \param Dictionary<string, string> will containt key-value pair of the config setting.
        * \param bool updateRepository
        * 
        * \return bool
        */
        public async Task<bool> UpdateConfigSettingInDeviceTable(Dictionary<string, string> keyValuePairs, bool updateRepository)
        {
            try
            {
                string configSettingStr = "";
                bool hasUpdate = false;
                string updatedConfigSettings = "";

                // Reads only the device's local config string, not the combined global value,
                // through the synchronous connection; the incoming pairs are merged into its
                // dictionary form.
                List<ConfigSettingsQueryResult> queryResults = database.Query<ConfigSettingsQueryResult>(QueryConstants.DeviceQueries.getLocalConfigDeviceSetting);
                if (queryResults != null && queryResults.Count > 0)
                {
                    configSettingStr = queryResults[0].config_settings;
                }

                //Convert config settgins into dictionary
                Dictionary<string, string> dbConfigSettings = CommonUtil.ConfigStringToDictionary(configSettingStr);

                // A null or empty input skips everything and the method returns false at the end,
                // while input that changes nothing returns true without writing.
                if (keyValuePairs != null && keyValuePairs.Count > 0)
                {

                    foreach (KeyValuePair<string, string> pair in keyValuePairs)
                    {
                        //if key already exist the value is updated if local and server values are different
                        if (dbConfigSettings.ContainsKey(pair.Key))
                        {
                            //hasUpdate value maintained to avoid update to database/mobile repository if there are no changes in the setting
                            if (dbConfigSettings[pair.Key] != pair.Value)
                            {
                                // A differing value marks an update, and the new value replaces
                                // the old one. Example: stored 'fd=0;pv=1' with input {fd: 1}
                                // flags a change, and the string written back carries fd=1 and
                                // pv=1.
                                hasUpdate = true;
                            }
                            hasUpdate = (hasUpdate || !dbConfigSettings.ContainsValue(pair.Value)); //for key-value pair that doesnt exist earlier
                            dbConfigSettings[pair.Key] = pair.Value;

                        }
                        else //if key does not exist in config settings new key value is added in config setting and database is updated
                        {
                            // A key not yet stored is added and always counts as a change.
                            dbConfigSettings.Add(pair.Key, pair.Value);
                            hasUpdate = true;
                        }
                    }

                    //update local config settings
                    if (hasUpdate)
                    {
                        // The whole dictionary is turned back into a string by CommonUtil and
                        // written to config_settings. The statement has no WHERE clause, so it
                        // writes every tblDevices row.
                        updatedConfigSettings = CommonUtil.DictionaryToConfigString(dbConfigSettings);
                        string query = "UPDATE tblDevices SET config_settings = ? ";
                        int x = await databaseAsync.ExecuteAsync(query, updatedConfigSettings);
                        // The repository is reloaded only when a row changed and the caller asked
                        // for it. The return value reflects the database write, not the result of
                        // the reload.
                        if (x > 0 && updateRepository)
                            await SetDeviceSettingsToRepository(null);
                        return x > 0;
                    }
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (IndexOutOfRangeException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// \brief Update the visit_type_id of User by userId by visitTypeId
        /// \param int userId The primary key for User.
        /// \param int visitTypeId The primary key for visitType.
        /// \return bool
        /// </summary>
        internal async Task<bool> UpdateUserByVisitPurpose(int userId, int visitTypeId)
        {
            try
            {
                string query = "UPDATE tblUsers SET visit_type_id = ? WHERE user_id = ?";
                // Values are bound in placeholder order: the visit type first, then the user id in
                // the WHERE clause.
                int x = await databaseAsync.ExecuteAsync(query, visitTypeId, userId);
                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// \brief Get the visit type of User by userId
        /// \param int UserId The primary key for User.
        /// \return VisitTypesTable
        /// </summary>
        internal async Task<VisitTypesTable> GetVisitType(int UserId)
        {
            try
            {
                // The statement comes from QueryConstants and takes the user id as its only
                // parameter. The first matching row is returned, or null when none exists or the
                // query fails.
                string query = QueryConstants.VisitType.SelectVisitTypeName;
                List<VisitTypesTable> results = await databaseAsync.QueryAsync<VisitTypesTable>(query, UserId);
                if (results != null && results.Count > 0)
                {
                    return results[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// \brief To Get Client User Type Based On User ID
        /// </summary>
        /// \param int UserId
        /// <returns></returns>
        internal async Task<UserTypesModel> GetUserType(int UserId)
        {
            try
            {
                // Joins the user's user_type_id to tblUserTypes; a user with no matching type and
                // an unknown user both give null.
                string query = "SELECT UT.* FROM tblUserTypes AS UT JOIN tblUsers AS U ON UT.user_type_id = U.user_type_id WHERE user_id = ?";

                List<UserTypesModel> results = await databaseAsync.QueryAsync<UserTypesModel>(query, UserId);

                if (results != null && results.Count > 0)
                {
                    return results[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;

        }

        /// <summary>
        /// \brief To Get Client User Trade Based On User ID
        /// </summary>
        /// \param int UserId
        /// <returns></returns>
        internal async Task<TradeTypesModel> GetTradeType(int UserId)
        {
            try
            {
                // Same pattern for trades: the user's trade_id selects the tblTrades row, and null
                // is returned when there is no match.
                string query = "SELECT TT.* FROM tblTrades AS TT JOIN tblUsers AS U ON TT.trade_id = U.trade_id WHERE user_id = ?";

                List<TradeTypesModel> results = await databaseAsync.QueryAsync<TradeTypesModel>(query, UserId);

                if (results != null && results.Count > 0)
                {
                    return results[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// To get all visit types by client id
        /// </summary>
        /// \param int userClientId
        /// <returns></returns>
        internal async Task<IEnumerable<VisitTypesModel>> GetVisitTypes(int userClientId)
        {
            try
            {
                string query = QueryConstants.VisitType.SelectTypeName;

                // Returns the list directly: null signals a failure, while an empty list means the
                // client has no visit types.
                return await databaseAsync.QueryAsync<VisitTypesModel>(query, userClientId);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
        * \brief functionality to insert data into table
        * \param data to insert
        * \return bool
        * */
        public async Task<bool> InsertData<T>(T data)
        {
            try
            {
                // InsertAsync maps the object to its table by its type. The count of inserted rows
                // decides the result, and exceptions such as constraint violations are logged and
                // give false.
                int x = await databaseAsync.InsertAsync(data);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
        * \brief functionality to update data into table
        * \param data to update
        * \return bool
        * */
        public async Task<bool> UpdateData<T>(T data)
        {
            try
            {
                // UpdateAsync finds the row by the object's primary key; when no row has that key,
                // 0 rows change and false is returned.
                int x = await databaseAsync.UpdateAsync(data);

                return x > 0;

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> InsertTimeLogGeoLocation(double latitude, double longitude, int timeId, int zoneId)
        {
            // Coordinates are scaled to millionths of a degree and truncated toward zero by the
            // cast: 51.5073519 becomes 51507351 and -0.1277583 becomes -127758. The logoff columns
            // get 0 until UpdateTimeLogGeoLocation fills them.
            long notNullValue = 0, lat, lon;
            lat = (long)(latitude * 1000000);
            lon = (long)(longitude * 1000000);

            try
            {
                // login_zone_id is written only for a positive zone. Otherwise the column is left
                // out of the insert and gets the table's default.
                if (zoneId > 0)
                {
                    string query = "INSERT INTO tblTimeLogsGeoLocation " +
                       "(time_id, login_gps_longitude, login_gps_latitude, login_zone_id, " +
                       "logoff_gps_longitude, logoff_gps_latitude) " +
                       " VALUES (?, ?, ?, ?, ?, ?)";

                    int x = await databaseAsync.ExecuteAsync(query, timeId, lon, lat, zoneId, notNullValue, notNullValue);

                    return x > 0;
                }
                else
                {
                    string query = "INSERT INTO tblTimeLogsGeoLocation " +
                      "(time_id, login_gps_longitude, login_gps_latitude, " +
                       "logoff_gps_longitude, logoff_gps_latitude) " +
                       " VALUES (?, ?, ?, ?, ?)";

                    int x = await databaseAsync.ExecuteAsync(query, timeId, lon, lat, notNullValue, notNullValue);

                    return x > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }


        /// <summary>
        /// \brief To insert or update the wbs_type_id into tblTimeLogsGeoLocation  
        /// \param int time_id The primary key for tblTimeLogsGeoLocation.
        /// \param int wbs_type_id The foriegn key for tblWBSTypes.
        /// \return bool
        /// </summary>
        internal async Task<bool> AddOrUpdateTimeLogGeoLocationWBSTypeId(int time_id, int wbs_type_id)
        {
            try
            {
                // Insert-or-update on time_id. An existing geolocation row only gets the new
                // wbs_type_id; otherwise a new row is inserted with all four coordinates set to 0.
                string select = "SELECT * FROM tblTimeLogsGeoLocation WHERE time_id = ?";
                List<TimeLogsGeoLocationModel> logs = await databaseAsync.QueryAsync<TimeLogsGeoLocationModel>(select, time_id);
                // An empty result gives null here, which selects the insert branch.
                TimeLogsGeoLocationModel log = logs.FirstOrDefault();

                if (log != null)
                {
                    //update

                    string update = "UPDATE tblTimeLogsGeoLocation SET wbs_type_id = ? WHERE time_id = ?";
                    int rowsModified = await databaseAsync.ExecuteAsync(update, wbs_type_id, time_id);
                    return rowsModified > 0;

                }
                else
                {
                    //insert
                    long defaultGps = 0;
                    string insert = "INSERT INTO tblTimeLogsGeoLocation (time_id, login_gps_longitude, login_gps_latitude, logoff_gps_longitude, logoff_gps_latitude, wbs_type_id) VALUES (?, ?, ?, ?, ?, ?)";
                    int rowsModified = await databaseAsync.ExecuteAsync(insert, time_id, defaultGps, defaultGps, defaultGps, defaultGps, wbs_type_id);
                    return rowsModified > 0;
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
         * \brief To insert time log value, with location_wbs_id when it is set
         * \param TimeLogsModel model
         * \return bool
         */
        internal async Task<bool> InsertTimeLog(TimeLogsModel model)
        {
            try
            {
                int x = 0;
                // location_wbs_id is included only when it is positive; with 0 or a negative value
                // the column is left out and gets its default.
                if (model.location_wbs_id > 0)
                {
                    // The placeholders map to the arguments below by position, so adding a column
                    // means adding it at the same position in both the column list and the
                    // argument list.
                    string query = "INSERT INTO tblTimeLogs (" +
                    "location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, " +
                    "login_device_id, login_date, is_login_manual_entry, " +
                    "is_failed_identification, " +
                    "location_wbs_id) VALUES (?,?,?,?,?, ?, ?, ?, ?, ?, ?)";

                    x = await databaseAsync.ExecuteAsync(query, model.location_id, model.supplier_id, model.user_id,
                               model.user_type_id, model.trade_id, model.visit_type_id, model.login_device_id,
                               model.login_date, model.is_login_manual_entry,
                               model.is_failed_identification,
                               model.location_wbs_id);
                }
                else
                {
                    string query = "INSERT INTO tblTimeLogs (" +
                    "location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, " +
                    "login_device_id, login_date, is_login_manual_entry, " +
                    "is_failed_identification) VALUES (?,?,?,?,?, ?, ?, ?, ?, ?)";

                    x = await databaseAsync.ExecuteAsync(query, model.location_id, model.supplier_id, model.user_id,
                                   model.user_type_id, model.trade_id, model.visit_type_id, model.login_device_id,
                                   model.login_date, model.is_login_manual_entry,
                                   model.is_failed_identification);
                }


                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
         * \brief To update time log value based on isWBS flag
         * \param TimeLogsModel model
         * \param bool isWBS
         * \return bool
         */
        internal async Task<bool> UpdateTimeLog(TimeLogsModel model, bool isWBS)
        {
            try
            {
                string query;
                int x;
                // isWBS decides whether location_wbs_id is overwritten at sign-off; without it the
                // value stored at sign-in is kept.
                if (isWBS)
                {
                    query = "UPDATE tblTimeLogs SET " +
                        "logoff_date=?, logoff_device_id=?, " +
                        "is_logoff_manual_entry=?, location_wbs_id=? WHERE time_id = ?";

                    x = await databaseAsync.ExecuteAsync(query, model.logoff_date,
                                                   model.logoff_device_id, model.is_logoff_manual_entry, model.location_wbs_id,
                                                   model.time_id);
                }
                else
                {
                    query = "UPDATE tblTimeLogs SET " +
                        "logoff_date=?, logoff_device_id=?, " +
                        "is_logoff_manual_entry=? WHERE time_id = ?";
                    x = await databaseAsync.ExecuteAsync(query, model.logoff_date,
                                                   model.logoff_device_id, model.is_logoff_manual_entry,
                                                   model.time_id);
                }

                // false also when no time log has the model's time_id, since then no row changes.
                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task UpdateTimeLogFacialRecognition(TimeLogsFacialRecognitionModel model)
        {
            try
            {
                // Updates the facial-recognition row for the time log in place. The affected-row
                // count is not returned, so a missing row and a successful update look the same to
                // the caller.
                string query = "UPDATE tblTimeLogsFacialRecognition SET " +
                    " login_match=?, login_is_threshold_bypassed=?, login_is_gps_bypassed=?, " +
                    " logoff_match=?, logoff_is_threshold_bypassed=?, logoff_is_gps_bypassed=?, " +
                    " login_is_offline=?, logoff_is_offline=? " +
                    "WHERE time_id = ?";

                await databaseAsync.ExecuteAsync(query, model.login_match,
                    model.login_is_threshold_bypassed, model.login_is_gps_bypassed, model.logoff_match,
                    model.logoff_is_threshold_bypassed, model.logoff_is_gps_bypassed, model.login_is_offline, model.logoff_is_offline,
                    model.time_id);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /**
         * \brief To update time log logoff location value
         * \param double latitude
         * \param double longitude
         * \param int timeId
         * \param int zoneId
         * \return bool
         */
        internal async Task<bool> UpdateTimeLogGeoLocation(double latitude, double longitude, int timeId, int zoneId)
        {
            // Same micro-degree scaling as InsertTimeLogGeoLocation. Only the logoff coordinates
            // are written, plus logoff_zone_id when the zone is positive, so the login values stay
            // as inserted.
            long lat, lon;
            lat = (long)(latitude * 1000000);
            lon = (long)(longitude * 1000000);

            try
            {
                if (zoneId > 0)
                {
                    string query = "UPDATE tblTimeLogsGeoLocation " +
                       "SET logoff_gps_longitude = ? ,logoff_gps_latitude = ? , logoff_zone_id = ?" +
                       " WHERE time_id = ?";

                    int x = await databaseAsync.ExecuteAsync(query, lon, lat, zoneId, timeId);

                    // false when no geolocation row exists for the time id.
                    return x > 0;
                }
                else
                {
                    string query = "UPDATE tblTimeLogsGeoLocation " +
                       "SET logoff_gps_longitude = ? ,logoff_gps_latitude = ? " +
                       "WHERE time_id = ?";
                    int x = await databaseAsync.ExecuteAsync(query, lon, lat, timeId);

                    return x > 0;
                }


            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        internal async Task<TimeLogsModel> GetTimeLogsData(string loginDate, int userId)
        {
            try
            {
                // login_date is compared as an exact value, so the string passed in must match the
                // stored text character for character. The first matching row is returned.
                string query = "SELECT * FROM tblTimeLogs WHERE user_id = ? AND login_date = ?";

                List<TimeLogsModel> timeLogs = await databaseAsync.QueryAsync<TimeLogsModel>(query, userId, loginDate);
                if (timeLogs != null && timeLogs.Count > 0) return timeLogs[0];

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<List<TimeLogsModel>> GetAllTimeLog()
        {
            try
            {
                // Loads every time log; null means failure and an empty list means there are no
                // logs.
                string query = "SELECT * FROM tblTimeLogs";
                return await databaseAsync.QueryAsync<TimeLogsModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<TimeLogsImagesModel> GetTimeLogsImage(int timeId)
        {
            try
            {
                // Returns the first image row for the time log, or null when none exists or the
                // query fails.
                string query = "SELECT * FROM tblTimeLogsImages WHERE time_id = ?";

                List<TimeLogsImagesModel> timeLogs = await databaseAsync.QueryAsync<TimeLogsImagesModel>(query, timeId);
                if (timeLogs != null && timeLogs.Count > 0) return timeLogs[0];

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<bool> SetLocationDetails()
        {
            try
            {
                LocationDetailsModel locationDetails = null;
                // Reads the location and optional zone of the first device row. The LEFT JOIN
                // keeps the device when its zone_id matches no zone, leaving zone_name null.
                string query = "SELECT d.client_id, d.location_id, l.location_name, d.zone_id, z.zone_name, use_BREEAM,l.is_allow_email_mobile_verification " +
                    "FROM tblDevices as d " +
                    "JOIN tblLocations as l ON d.location_id = l.location_id " +
                    "LEFT JOIN tblLocationZones as z ON d.zone_id = z.zone_id";
                List<LocationDetailsModel> locations = await databaseAsync.QueryAsync<LocationDetailsModel>(query);

                // The first row becomes AppSettingsRepository.LocationDetails, which
                // SaveEvacuationInfoAndGetEvacuationId later reads; with no device row nothing is
                // stored and false is returned.
                if (locations.Count > 0)
                {
                    locationDetails = locations[0];
                    AppSettingsRepository.GetInstance().LocationDetails = locationDetails;
                    return true;
                }

            }
            catch (SQLiteException ex)
            {
                // On a database error, a second lookup by the device's unique id runs. It selects
                // the same columns except is_allow_email_mobile_verification and may set
                // LocationDetails, but this method still returns false.
                string deviceID = await DeviceInfoHelper.GetInstance.GetUniqueDeviceId();
                await IsDataAvailableInDB(deviceID);
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> IsDataAvailableInDB(string uniqueId)
        {
            try
            {
                // The unique id is written to the local log before the lookup, so the id used can
                // be traced.
                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> IsDataAvailableInDB->Unique_device_id : " + uniqueId);
                LocationDetailsModel locationDetails = null;
                string query = "SELECT d.client_id, d.location_id, l.location_name, d.zone_id, z.zone_name, use_BREEAM " +
                    "FROM tblDevices as d " +
                    "JOIN tblLocations as l ON d.location_id = l.location_id " +
                    "LEFT JOIN tblLocationZones as z ON d.zone_id = z.zone_id WHERE d.device_unique_id = ?";
                // Filtered by device_unique_id. A match is stored as LocationDetails exactly as in
                // SetLocationDetails, but without is_allow_email_mobile_verification.
                List<LocationDetailsModel> locations = await databaseAsync.QueryAsync<LocationDetailsModel>(query, uniqueId);

                if (locations.Count > 0)
                {
                    locationDetails = locations[0];
                    AppSettingsRepository.GetInstance().LocationDetails = locationDetails;
                    return true;
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
         * \brief get maximum working hours
         * \returns int  maximum working hours from the location setting, or the default
         * */
        private async Task<int> GetMaxWorkingHours()
        {
            // 14 is the fallback when the query fails, returns no row, or stores 0 in
            // auto_signout_hours. Example: auto_signout_hours 10 gives 10, and 0 gives 14.
            int defaultValue = 14;
            try
            {
                string query = QueryConstants.Locations.SelectSignOutHours;

                List<LocationDetailsModel> cur = await databaseAsync.QueryAsync<LocationDetailsModel>(query);
                if (cur.Count > 0)
                    defaultValue = cur[0].auto_signout_hours == 0 ? 14 : cur[0].auto_signout_hours;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // Every call also stores the value in AppSettingsRepository, so each cut-off
            // computation refreshes that setting.
            AppSettingsRepository.GetInstance().MaximumWorkingHours = defaultValue;
            return defaultValue;
        }

        internal async Task<bool> UpdateUserRetry(int userTokenId, int count)
        {
            try
            {
                bool result = true;
                int dbResult = 0;

                // A count of 4 or more deactivates the token instead of storing the count.
                // Example: count 3 stores retry_count 3 and returns true, while count 4 sets
                // is_active 0 and returns false. Both paths stamp retry_count_date with the
                // current time, and a write that changes no row gives false.
                if (count >= 4)
                {
                    result = false;
                    string query = "UPDATE tblUserTokens SET is_active = ?, retry_count_date = ? WHERE user_token_id = ?";
                    dbResult = await databaseAsync.ExecuteAsync(query, 0, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"), userTokenId);
                }
                else
                {
                    string query = "UPDATE tblUserTokens SET retry_count = ?, retry_count_date = ? WHERE user_token_id = ?";
                    dbResult = await databaseAsync.ExecuteAsync(query, count, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"), userTokenId);
                }

                if (dbResult > 0)
                {
                    return result;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<int> GetRetryCount(int tokenId)
        {
            try
            {
                string query = "SELECT * FROM tblUserTokens WHERE user_token_id = ?";
                List<UserTokensModel> result = await databaseAsync.QueryAsync<UserTokensModel>(query, tokenId);
                if (result.Count > 0)
                {
                    // The stored retry_count of the first matching token.
                    return result[0].retry_count;
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            // 1 is returned when no token row matches or the query fails, not 0.
            return 1;
        }

        internal async Task<UserTokensModel> GetUserTokensModel(int userId)
        {
            try
            {
                // Filters are appended according to device settings. In mandatory or optional
                // single-user mode, only tokens whose token_number equals this device's saved id
                // match. Unless manual sign-in is eager or eagerpin, only tokens of the sign-in
                // token type match. Both values are integers and are formatted into the text; only
                // the user id is bound.
                string query = "SELECT * FROM tblUserTokens WHERE user_id = ? AND is_active = 1";

                if (AppSettingsRepository.GetInstance().IsSingleUserMode == (int)SingleUserMode.mandatory || AppSettingsRepository.GetInstance().IsSingleUserMode == (int)SingleUserMode.optional)
                    query = query + " AND token_number = " + LocalPropertiesStorage.GetDeviceId().ToString();

                if (AppSettingsRepository.GetInstance().ManualSignin != (int)SignInMode.eager
                    && AppSettingsRepository.GetInstance().ManualSignin != (int)SignInMode.eagerpin)
                    query = query + " AND token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId.ToString();

                List<UserTokensModel> result = await databaseAsync.QueryAsync<UserTokensModel>(query, userId);

                if (result.Count > 0)
                {
                    return result[0];
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<List<TableUserTokens>> GetTblUserTokens(int userId, int tokenTypeId)
        {
            try
            {
                // Limited to the ten token_number values listed and to active rows that hold token
                // data. The list is returned as is; null only on failure.
                string query = "SELECT * FROM tblUserTokens WHERE token_number IN ('21', '22', '23', '24', '25', '26', '27', '28', '29', '30') AND token_data IS NOT NULL AND is_active = 1 AND user_id = ? AND token_type_id = ?";
                List<TableUserTokens> result = await databaseAsync.QueryAsync<TableUserTokens>(query, userId, tokenTypeId);

                return result;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<List<TableUserTokens>> GetUserTokensByType(int userId, int tokenTypeId)
        {
            try
            {
                string query = "SELECT * FROM tblUserTokens WHERE is_active = 1 AND user_id = ? AND token_type_id = ?";
                List<TableUserTokens> result = await databaseAsync.QueryAsync<TableUserTokens>(query, userId, tokenTypeId);

                return result;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<List<TableUserTokens>> GetSingleUserSignInTokenForUser(int userId)
        {
            try
            {
                // Joining token_number to tblDevices.device_id keeps only Device-type tokens whose
                // number is a device id present in this database.
                string query = "SELECT * FROM tblUserTokens as tfp JOIN tblDevices as D ON D.device_id = tfp.token_number WHERE tfp.is_active = 1 AND user_id = ? AND token_type_id = ?";
                List<TableUserTokens> result = await databaseAsync.QueryAsync<TableUserTokens>(query, userId, (int)DonTokenTypeName.Device);

                return result;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<bool> IsUserHasToken(int userId, int tokenTypeId)
        {
            try
            {
                // Counts the user's active tokens of the type: true when at least one exists,
                // false when none exist or the query fails.
                string query = "SELECT COUNT(*) as Count FROM tblUserTokens WHERE is_active = 1 AND user_id = ? AND token_type_id = ?";
                List<TotalCountQueryResult> result = await databaseAsync.QueryAsync<TotalCountQueryResult>(query, userId, tokenTypeId);

                if (result != null && result.Count > 0)
                {
                    return result[0].Count > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        public async Task<int?> GetTokenHolderIdByTokenTypeIdAndNumber(int tokenTypeId, string tokenNumber)
        {
            try
            {
                // LIMIT 1 returns at most one holder even when several users share the token
                // number, and is_active is not checked here.
                List<UserTokenResult> result = await databaseAsync.QueryAsync<UserTokenResult>("SELECT U.user_id FROM tblUsers AS U INNER JOIN tblUserTokens AS UT ON U.user_id = UT.user_id WHERE UT.token_number = ? AND UT.token_type_id = ? LIMIT 1", tokenNumber, tokenTypeId);
                if (result.Count < 1)
                {
                    return null;
                }

                // The result has at least one row at this point, so FirstOrDefault returns that
                // row.
                return result.FirstOrDefault().user_id;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<TimeLogsFacialRecognitionModel> GetTblTimeLogsFacialRecognition(int timeId)
        {
            try
            {
                string query = "SELECT * FROM tblTimeLogsFacialRecognition WHERE time_id = ?";
                List<TimeLogsFacialRecognitionModel> result = await databaseAsync.QueryAsync<TimeLogsFacialRecognitionModel>(query, timeId);

                if (result.Count == 0)
                    return null;

                // The first facial-recognition row for the time log; more than one row is never
                // reported.
                return result.First();
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<List<TableUserTokens>> GetTokenByTokenNumberAndTokenType(string tokenNumber, int tokenTypeId)
        {
            try
            {
                // Active tokens with this number and type; there can be several, and they are all
                // returned.
                string query = "SELECT * FROM tblUserTokens WHERE is_active = 1 AND token_number = ? AND token_type_id = ?";
                List<TableUserTokens> result = await databaseAsync.QueryAsync<TableUserTokens>(query, tokenNumber, tokenTypeId);

                return result;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<OperativeDetailModel> GetUserById(int userId)
        {
            int maxWorkingHours = await GetMaxWorkingHours();
            string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);
            try
            {
                // IsSignInItem is 1 when the user has no open time log (logoff_date NULL) with
                // login_date after the cut-off, and 0 when such a log exists. The LEFT JOIN with
                // tblTimeLogs, ordered by login_date DESC with LIMIT 1, picks the latest log, so
                // login_date is the user's most recent sign-in, and users with no logs are still
                // returned. user_guid is returned both as hex text and raw.
                string query = "SELECT u.*, tLog.login_date, u.first_name || ' ' || u.last_name AS FullName, hex(u.user_guid) AS user_guid, u.user_guid AS user_guid_raw, uType.user_type_name, sup.supplier_name, Tra.trade_name, " +
                    "(u.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '" + timeOut + "')) AS IsSignInItem " +
                    "FROM tblUsers as u " +
                    "LEFT JOIN tblSuppliers as sup ON u.supplier_id = sup.supplier_id " +
                    "LEFT JOIN tblTimeLogs as tLog ON u.user_id = tLog.user_id " +
                    "LEFT JOIN tblUserTypes as uType ON uType.user_type_id = u.user_type_id " +
                    "LEFT JOIN tblTrades as Tra ON Tra.trade_id = U.trade_id " +
                    "WHERE u.user_id = ?" +
                    "ORDER BY tLog.login_date DESC LIMIT 1";

                List<OperativeDetailModel> user = await databaseAsync.QueryAsync<OperativeDetailModel>(query, userId);

                if (user.Count > 0) return user.First();
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<FacialRecognitionSettingsModel> GetFacialRecognitionSettings(int deviceId)
        {
            try
            {
                // Settings come from the location linked to the given device; null when the device
                // is unknown or the query fails.
                string query = "SELECT l.facial_recognition_threshold_percentage, " +
                    " l.is_bypass_facial_recognition_threshold, l.is_bypass_gps_facial_recognition " +
                    "FROM tblLocations AS l " +
                    "JOIN tblDevices AS d " +
                    "ON d.location_id = l.location_id where d.device_id = ?";

                List<FacialRecognitionSettingsModel> facialRecognitionSettings = await databaseAsync.QueryAsync<FacialRecognitionSettingsModel>(query, deviceId);

                if (facialRecognitionSettings.Count > 0) return facialRecognitionSettings.First();
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        internal async Task<bool> InsertUserTokens(TableUserTokens userTokens)
        {
            try
            {
                // token_number is not part of this insert, so it gets the column default.
                // AddMifareToken goes through InsertData instead and sets token_number on the
                // model.
                string query = "INSERT INTO tblUserTokens " +
                                "(user_id, is_active, revision_no, token_type_id, enrolled_device_id, " +
                                "valid_from, token_data) " +
                                "VALUES (?,?,?,?,?,?,?)";

                int result = await databaseAsync.ExecuteAsync(query, userTokens.user_id, userTokens.is_active, userTokens.revision_no,
                           userTokens.token_type_id, userTokens.enrolled_device_id, userTokens.valid_from,
                           userTokens.token_data);

                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
         * \brief functionality to get all locationZoneInfo
         * \param void
         * \return LocationDetailsModel
         * */
        internal async Task<IEnumerable<LocationDetailsModel>> GetAllLocationZones()
        {
            try
            {
                string query = "SELECT zone_id, zone_name FROM tblLocationZones";

                List<LocationDetailsModel> list = await databaseAsync.QueryAsync<LocationDetailsModel>(query);

                // A synthetic 'All Zones' entry with zone_id 0 is placed first, so the list is
                // never empty after a successful query; on failure null is returned instead.
                list.Insert(0, new LocationDetailsModel { zone_name = "All Zones", zone_id = 0 });
                return list;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
         * \brief functionality to get all zones of a location that have WBS entries
         * \param int locationId
         * \return List<ZonesModel>
         * */
        internal async Task<List<ZonesModel>> GetZonesWithWBS(int locationId)
        {
            List<ZonesModel> list = new List<ZonesModel>();
            try
            {
                string query = "SELECT * FROM tblLocationZones WHERE location_id = ? ORDER By zone_name";

                string queryWBS = "SELECT * FROM tblLocationWBS WHERE zone_id = ? ORDER By wbs_name";

                // One WBS query runs per zone, and zones without WBS rows are left out. If a later
                // query fails, the zones collected so far are still returned.
                List<ZonesModel> zones = await databaseAsync.QueryAsync<ZonesModel>(query, locationId);
                foreach (var zonesModel in zones)
                {
                    List<LocationWBSTable> listWbs = await databaseAsync.QueryAsync<LocationWBSTable>(queryWBS, zonesModel.zone_id);
                    // The null check keeps WBSList from being null, so the count test below is
                    // always safe to evaluate.
                    zonesModel.WBSList = listWbs ?? new List<LocationWBSTable>();

                    if (zonesModel.WBSList.Count > 0)
                        list.Add(zonesModel);
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return list;
        }

        /**
         * \brief functionality to get all WBS Type
         * \param void
         * \return List<WBSType>
         * */
        internal async Task<List<WBSType>> GetWBSTypes()
        {
            try
            {
                // Sorted by wbs_name; null on failure, an empty list when no types exist.
                string query = "SELECT * FROM tblWBSTypes ORDER BY wbs_name ASC";

                List<WBSType> list = await databaseAsync.QueryAsync<WBSType>(query);

                return list;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
        * To get all Locations
        * \param void
        * \return List of Locations
        * */
        internal async Task<List<Location>> GetLocations()
        {
            try
            {
                string query = "SELECT * FROM tblLocations ORDER BY location_name ASC";

                // All locations sorted by name; null on failure.
                List<Location> locations = await databaseAsync.QueryAsync<Location>(query);

                return locations;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /**
        * This will get total location from tblLocations
        * 
        * \param void
        * \return bool
        * */
        internal async Task<bool> HasManyLocations()
        {
            try
            {
                // true when tblLocations has at least one row, false for an empty table or a
                // failure.
                string query = "SELECT COUNT(*) as Count FROM tblLocations";

                List<TotalCountQueryResult> count = await databaseAsync.QueryAsync<TotalCountQueryResult>(query);

                if (count != null && count.Count > 0)
                {
                    return count[0].Count > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
         * To get all Zones based on location id
         * \param int locationId
         * \return List of Zones
         * */
        internal async Task<ObservableCollection<ZonesModel>> GetLocationZones(int locationId)
        {
            try
            {
                string query = "SELECT * FROM tblLocationZones WHERE location_id = ? ORDER By zone_name";

                List<ZonesModel> list = await databaseAsync.QueryAsync<ZonesModel>(query, locationId);

                // Wraps the zones of the location for UI binding; null on failure rather than an
                // empty collection.
                var zones = new ObservableCollection<ZonesModel>(list);
                return zones;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
         * To get all Locations WBS List based on zone id
         * \param int zoneId
         * \return List of LocationWBS
         * */
        internal async Task<ObservableCollection<LocationWBSTable>> GetLocationWBS(int zoneId)
        {
            try
            {
                string query = "SELECT * FROM tblLocationWBS WHERE zone_id = ? ORDER By wbs_name";

                List<LocationWBSTable> list = await databaseAsync.QueryAsync<LocationWBSTable>(query, zoneId);

                // WBS entries of the zone sorted by name; null on failure.
                return new ObservableCollection<LocationWBSTable>(list);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
         * Get the HSText from tblLocation table WHERE location_id and client_id
         * \param int locationId
         * \param int clientId
         * \return string
         * */
        internal async Task<string> GetHealthAndSafetyText(int locationId, int clientId)
        {
            string defaultValue = null;
            try
            {
                // Returns the first row's hs_text for the location and client, or null when none
                // exists or the query fails.
                string query = QueryConstants.Locations.SelectHSTextByLocationClient;
                var cur = await databaseAsync.QueryAsync<LocationDetailsModel>(query, locationId, clientId);
                if (cur.Count > 0)
                {
                    defaultValue = cur[0].hs_text;
                }
                return defaultValue;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return defaultValue;
        }

        /**
         * Get the Setting values from tblLocation table WHERE location_id 
         * \param int locationId
         * \return LocationGps
         * */
        internal async Task<LocationGpsModel> GetLocationGpsSettingsByLocationId(int locationId)
        {
            try
            {
                string query = "SELECT * FROM tblLocations WHERE location_id = ?";

                List<LocationGpsModel> result = await databaseAsync.QueryAsync<LocationGpsModel>(query, locationId);

                if (result.Count == 0) return null;

                return result.First();
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /**
      * Get the ds text from tblClients for the device's client, or the overridden client
      * \return string
      * */
        internal async Task<string> GetDataProtectionText()
        {
            string defaultValue = null;
            try
            {
                // Without an override, the join gives the ds_text of the device's client. When
                // SignInSignOutRepository.ClientIdOverride has a value, the WHERE clause narrows
                // the result to that client, whose id is formatted into the text as an integer.
                string query = "SELECT ds_text FROM tblClients AS C JOIN tblDevices AS D ON D.client_id = C.client_id";

                int? clientIdOverride = SignInSignOutRepository.GetInstance().ClientIdOverride;

                if (clientIdOverride.HasValue)
                {
                    query = $"{query} WHERE C.client_id = {clientIdOverride.Value}";
                }

                var cur = await databaseAsync.QueryAsync<ClientsModel>(query);

                if (cur != null && cur.Count > 0)
                {
                    defaultValue = cur[0].ds_text;
                }
                return defaultValue;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return defaultValue;
        }

        /**
      * Called to check in user database to see user has agreed for HS
      * \return bool
      * */
        internal async Task<bool> IsHealthAndSafetyAccepted(int locationId, int userId)
        {
            try
            {
                // true when a tblUserLocations row marks the user as inducted at the location; no
                // row and failure both give false.
                string query = "SELECT * FROM tblUserLocations WHERE location_id = ? AND user_id = ? AND is_inducted = 1";
                var cur = await databaseAsync.QueryAsync<UserLocationModel>(query, locationId, userId);
                if (cur.Count > 0)
                {
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
      * Called to check in user database to see user has agreed for DS
      * \return bool
      * */
        internal async Task<bool> IsDataProtectionAccepted(int locationId, int userId)
        {
            try
            {
                // Same check as for health and safety, using the data-protection column
                // is_ds_accepted.
                string query = "SELECT * FROM tblUserLocations WHERE location_id = ? AND user_id = ? AND is_ds_accepted = 1";
                var cur = await databaseAsync.QueryAsync<UserLocationModel>(query, locationId, userId);
                if (cur.Count > 0)
                {
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        internal async Task<int?> GetOnlineInductionState(int userId, int locationId)
        {
            try
            {
                // null means there is no user-location row, or the query failed; otherwise the
                // stored oli_inducted value is returned, which may itself be null.
                string query = "SELECT oli_inducted FROM tblUserLocations WHERE user_id = ? AND location_id = ?";
                var userLocations = await databaseAsync.QueryAsync<UserLocationModel>(query, userId, locationId);
                UserLocationModel userLocation = userLocations.FirstOrDefault();

                if (userLocation != null)
                {
                    return userLocation.oli_inducted;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
          * Called when user confirms to Data Protection. So that no need for further confirmation on DS
          * \return bool
          * */
        internal async Task<bool> UpdateDataProtectionVisible(int locationId, int userId)
        {
            try
            {
                // Insert-or-update. The existence check and the write are separate statements, and
                // a check that fails with an error returns false, so an insert is tried instead.
                // Dates are written as 'yyyy-MM-dd HH:mm:ss'.
                bool isExist = await IsUserLocationsAvailabe(locationId, userId);

                if (isExist)
                {
                    string query = "UPDATE tblUserLocations SET is_ds_accepted = ?, ds_ack_date = ? WHERE user_id = ? AND location_id = ?";

                    int x = await databaseAsync.ExecuteAsync(query, true, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);

                    return x > 0;
                }
                else
                {
                    // A new row carries only the acknowledgement columns and the two ids; the
                    // other columns get their defaults.
                    string query = "INSERT INTO tblUserLocations (is_ds_accepted, ds_ack_date, user_id, location_id) VALUES (?,?,?,?)";
                    int x = await databaseAsync.ExecuteAsync(query, true, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);
                    return x > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
         * Called when user confirms to Health AND Safety. So that no need for further confirmation on HS
         * \return bool
         * */
        internal async Task<bool> UpdateHealthAndSafetyVisible(int locationId, int userId)
        {
            try
            {
                bool isExist = await IsUserLocationsAvailabe(locationId, userId);

                if (isExist)
                {
                    // Sets is_inducted to 1 with the current date and leaves the data-protection
                    // and PPE columns unchanged.
                    string query = "UPDATE tblUserLocations SET is_inducted = 1, inducted_date = ? WHERE user_id = ? AND location_id = ?";

                    int x = await databaseAsync.ExecuteAsync(query, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);

                    return x > 0;
                }
                else
                {
                    // The insert binds true for is_inducted where the update writes the literal 1;
                    // both set the flag.
                    string query = "INSERT INTO tblUserLocations (is_inducted, inducted_date, user_id, location_id) VALUES (?,?,?,?)";
                    int x = await databaseAsync.ExecuteAsync(query, true, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);
                    return x > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }


        /**
         * Called when user confirms to PPE job safety. So that no need for further confirmation on PPE
         * \return bool
         * */
        internal async Task<bool> UpdatePPEJobSafetyVisible(int locationId, int userId)
        {
            try
            {
                bool isExist = await IsUserLocationsAvailabe(locationId, userId);

                if (isExist)
                {
                    // PPE job-safety acknowledgement: sets is_jobsafety with the current date,
                    // which IsPPEFoundInUserLocation reads back.
                    string query = "UPDATE tblUserLocations SET is_jobsafety = 1, jobsafety_ack_date = ? WHERE user_id = ? AND location_id = ?";

                    int x = await databaseAsync.ExecuteAsync(query, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);

                    return x > 0;
                }
                else
                {
                    string query = "INSERT INTO tblUserLocations (is_jobsafety, jobsafety_ack_date, user_id, location_id) VALUES (?,?,?,?)";
                    int x = await databaseAsync.ExecuteAsync(query, true, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"), userId, locationId);
                    return x > 0;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }
        /// <summary>
        /// Shared existence check for the three acknowledgement methods; no row and a failure both
        /// give false.
        /// </summary>
        private async Task<bool> IsUserLocationsAvailabe(int locationId, int userId)
        {
            try
            {
                string query = "SELECT * FROM tblUserLocations WHERE user_id = ? AND location_id = ?";
                var x = await databaseAsync.QueryAsync<UserLocationModel>(query, userId, locationId);
                return x.Count > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        public async Task<UserLocationModel> GetUserLocation(int locationId, int userId)
        {
            try
            {
                // Same lookup as the existence check, but returns the first row itself; null when
                // none exists or the query fails.
                string query = "SELECT * FROM tblUserLocations WHERE user_id = ? AND location_id = ?";
                var x = await databaseAsync.QueryAsync<UserLocationModel>(query, userId, locationId);

                if (x != null && x.Count > 0)
                {
                    return x[0];
                }

            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /**
         * \brief To Delete already saved User's Ppe data from tblUserPPE
         * \param user id
         * \param userLocation
         * \return bool
         * */
        internal async Task<bool> DeleteUserPPEDataForUserAndLocation(int userId, int locationId)
        {
            try
            {
                // Deletes every PPE choice of the user at that location. The result is false when
                // no row matched as well as on error.
                string query = "DELETE FROM tblUserPPE WHERE user_id = ? AND location_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, userId, locationId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
         * \brief To Insert multiple UserPPE data into tblUserPPE
         * \param user id
         * \param IEnumerable<UserPPEModel> ppe type list
         * \return Task
         * */
        async internal Task InsertUserPPEData(int userID, int locationId, IEnumerable<UserPPEModel> ppeTypes)
        {
            try
            {
                // Each item goes through InsertData, which catches its own errors, so a failed
                // item is logged and the loop moves on to the next; the outer catch only sees
                // errors from enumerating ppeTypes.
                foreach (UserPPEModel item in ppeTypes)
                {
                    await InsertData(item);
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /**
         * \brief To Get All PPE Based on Location Id and
         * \param locationId and  clientId
         * \return ObservableCollection<PPEModel>  ppelist
         * */
        internal async Task<ObservableCollection<PPEModel>> GetLocationPPEList(int locationId, int clientId)
        {
            try
            {
                ObservableCollection<PPEModel> concatenatedList = new ObservableCollection<PPEModel>();
                // Mandatory items are the client's PPE linked to the location in tblLocationPPE.
                // They come first, sorted by ppe_item, marked mandatory and unselected.
                string query = "SELECT ppe_id, ppe_item FROM tblPPE WHERE ppe_id IN (SELECT ppe_id FROM tblLocationPPE WHERE location_id = ?) AND client_id = ? ORDER BY ppe_item";
                var mandatoryPPEList = await databaseAsync.QueryAsync<PPEModel>(query, locationId, clientId);
                foreach (PPEModel item in mandatoryPPEList)
                {
                    item.ppeMandatory = true;
                    item.isPPESelected = false;
                    concatenatedList.Add(item);
                }
                // The client's remaining PPE items follow, also sorted and unselected; this query
                // also reads is_active and the first does not. Example: items A, B and C with only
                // B linked to the location give B, then A and C.
                query = "SELECT ppe_id, ppe_item, is_active FROM tblPPE WHERE ppe_id NOT IN (SELECT ppe_id FROM tblLocationPPE WHERE location_id = ?) AND client_id = ? ORDER BY ppe_item";

                var otherPPEList = await databaseAsync.QueryAsync<PPEModel>(query, locationId, clientId);
                foreach (PPEModel item in otherPPEList)
                {
                    item.ppeMandatory = false;
                    item.isPPESelected = false;
                    concatenatedList.Add(item);
                }
                return concatenatedList;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        /**
        * Called to check if user is signed in and not yet signed out within the max working hours
        * \return bool
        * */
        internal async Task<bool> IsUserSignedInToday(int userID)
        {
            int maxWorkingHours = await GetMaxWorkingHours();
            string logOffTimeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);

            // QueryConstants builds the statement with the user id and the cut-off in the text;
            // any returned row counts as signed in.
            string query = QueryConstants.UserSignedInTodayQuery(userID, logOffTimeOut);

            try
            {
                List<TimeLogsModel> result = await databaseAsync.QueryAsync<TimeLogsModel>(query);

                if (result != null && result.Count > 0)
                {
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> IsPPEFoundInUserLocation(int locationId, int userId)
        {
            try
            {
                // true when the user has confirmed PPE job safety at the location, as set by
                // UpdatePPEJobSafetyVisible.
                string query = "SELECT * FROM tblUserLocations WHERE location_id = ? AND user_id = ? AND is_jobsafety = 1";
                var cur = await databaseAsync.QueryAsync<UserLocationModel>(query, locationId, userId);
                if (cur.Count > 0)
                {
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }


        /**
         * \brief To check that all mandatory PPE of the location is selected by the user
         * \param locationId and  userId
         * \return bool
         * */
        internal async Task<bool> IsAllMandatePPESeleced(int locationId, int userId)
        {
            try
            {
                // Lists the location's PPE items that the user has not selected there. Example:
                // the location requires items 1 and 2 and the user chose 1, so item 2 is returned
                // and the result is false. Errors fall through to true.
                string query = "SELECT ppe_id FROM tblLocationPPE WHERE location_id = ? AND " +
                    " ppe_id NOT IN (SELECT ppe_id FROM tblUserPPE WHERE location_id = ? AND user_id = ? ) ";

                var list = await databaseAsync.QueryAsync<PPEModel>(query, locationId, locationId, userId);

                if (list != null && list.Count > 0)
                    return false;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return true;
        }

        /**
         * \brief To insert into device logs table
         * \param deviceId - device id
         * \param smallMsg - small msg with max length of 32 characters
         * \param fullMsg - full msg with max length of 128 characters
         * \param typeId - indicate the info,warning,error,etc
         * \return bool
         * */
        public async Task<bool> InsertToDeviceLogs(int deviceId, string smallMsg, string fullMsg, int typeId)
        {
            try
            {
                // A null full message is stored as an empty string. Messages longer than 128
                // characters are cut to their first 127, while a message of exactly 128 is kept
                // whole. The short message is passed on unchanged, and both catch paths fall
                // through to return true.
                if (fullMsg == null) fullMsg = "";

                if (fullMsg != null && fullMsg.Length > 128)
                {
                    fullMsg = fullMsg.Substring(0, 127);
                }
                string query = "INSERT INTO tblDeviceLogs (log_type_id, device_id, log_date, short_description, full_description) VALUES (?, ?, ?, ?, ?)";

                int x = await databaseAsync.ExecuteAsync(query, typeId, deviceId, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"), smallMsg, fullMsg);
                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return true;
        }

        private List<TimeLogsResetModel> GetAllTimeLogsForReset()
        {
            List<TimeLogsResetModel> timeLogs = new List<TimeLogsResetModel>();

            try
            {
                // Each time log with the user's names, the supplier's name and both GUIDs as hex
                // text. The LEFT JOINs keep logs whose user or supplier has no row, with those
                // fields null. Runs on the synchronous connection.
                string query = "SELECT U.first_name, U.last_name, S.supplier_name, hex(U.user_guid) AS user_guid, hex(S.supplier_guid) AS supplier_guid, tl.* FROM tblTimeLogs as tl LEFT JOIN tblUsers U ON U.user_id = tl.user_id LEFT JOIN tblSuppliers S ON S.supplier_id = tl.supplier_id";

                timeLogs = database.Query<TimeLogsResetModel>(query);
                return timeLogs;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        private List<string> GetTableInfo(string tableName)
        {
            try
            {
                // The five joined columns lead the header, followed by every tblTimeLogs column in
                // table order except z_rv. These names are then read as properties of
                // TimeLogsResetModel by name.
                List<string> tableColumns = new List<string>() { "first_name", "last_name", "supplier_name", "user_guid", "supplier_guid" };

                List<SQLiteConnection.ColumnInfo> tableInfo = databaseAsync.GetConnection().GetTableInfo(tableName);
                foreach (SQLiteConnection.ColumnInfo column in tableInfo)
                {
                    if (!column.Name.Equals("z_rv"))
                        tableColumns.Add(column.Name);
                }
                return tableColumns;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        public string GetBackupTimelogsCSVString()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                List<TimeLogsResetModel> timeLogs = GetAllTimeLogsForReset();

                // With no logs, or when the column list cannot be read, the result is an empty
                // string.
                if (timeLogs != null && timeLogs.Count > 0)
                {
                    List<string> tableColumns = GetTableInfo("tblTimeLogs");
                    if (tableColumns != null)
                    {
                        // Header row: the names joined by '|', starting
                        // 'first_name|last_name|supplier_name|user_guid|supplier_guid|' and
                        // followed by the table's own columns.
                        for (int i = 0; i < tableColumns.Count; i++)
                        {
                            if (i == 0)
                            {
                                sb.Append(tableColumns[i]);
                            }
                            else
                            {
                                sb.Append("|" + tableColumns[i]);
                            }
                        }

                        foreach (TimeLogsResetModel log in timeLogs)
                        {
                            // Records are separated by the literal five-character text 'CR/LF',
                            // not by line breaks, so the whole backup is a single line of text.
                            sb.Append("CR/LF");
                            for (int col = 0; col < tableColumns.Count; col++)
                            {
                                try
                                {
                                    // Every field after the first is prefixed with '|', and a null
                                    // property value adds nothing after its separator. If reading
                                    // a field throws, nothing is appended for it, separator
                                    // included, and the stack trace goes to the local log.
                                    if (col > 0)
                                        sb.Append("|" + CommonUtil.GetPropValue(log, tableColumns[col])?.ToString());
                                    else
                                        sb.Append(CommonUtil.GetPropValue(log, tableColumns[col]));
                                }
                                catch (Exception e)
                                {
                                    LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> GetBackupDataForResetDB -> Exception : " + e.StackTrace);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return sb.ToString();
        }


        public async Task<ObservableCollection<JourneyTypeModel>> GetJourneyTypes()
        {
            List<JourneyTypeModel> list = new List<JourneyTypeModel>();

            try
            {
                // Journey types in their sort column order; an empty collection on failure.
                string query = "SELECT * FROM tblJourneyType ORDER BY sort";

                list = await databaseAsync.QueryAsync<JourneyTypeModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // Built from the empty list when the query failed, so the result is never null.
            ObservableCollection<JourneyTypeModel> retList = new ObservableCollection<JourneyTypeModel>(list);
            return retList;
        }

        public async Task<ObservableCollection<FuelTypesModel>> GetFuelTypes()
        {
            List<FuelTypesModel> list = new List<FuelTypesModel>();

            try
            {
                // Fuel types in the order the table returns them; the collection is empty on
                // failure.
                string query = "SELECT * FROM tblFuelTypes";

                list = await databaseAsync.QueryAsync<FuelTypesModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            ObservableCollection<FuelTypesModel> retList = new ObservableCollection<FuelTypesModel>(list);
            return retList;
        }

        public async Task<BreeamTemplateModel> GetBreeamTemplateModel(int userId)
        {
            BreeamTemplateModel model = null;

            try
            {
                // A user's BREEAM template; only the first row is used when several exist.
                string query = "SELECT * FROM tblBREEAMTemplate WHERE user_id = ?";
                List<BreeamTemplateModel> list = await databaseAsync.QueryAsync<BreeamTemplateModel>(query, userId);
                if (list != null && list.Count > 0)
                {
                    model = list[0];
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return model;
        }

        /// <summary>
        /// To Update Breeam Template Table based on UserId, with a dynamic SET clause
        /// </summary>
        /// <param name="userId"></param>        
        /// <returns></returns>
        public async Task<bool> UpdateBreeamTemplateModel(int userId, string paramQuery)
        {
            try
            {
                // paramQuery is inserted as the SET list exactly as given, for example "col1 =
                // value1, col2 = value2"; only user_id is bound, so the caller supplies complete
                // SQL text with any quoting.
                string query = "UPDATE tblBREEAMTemplate SET " + paramQuery + " WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// To Insert new breeam entry value based on time_id_in using BreeamTemplateModel
        /// </summary>
        /// <param name="timeIdIn">time_id_in: timelog id for sigin</param>
        /// <param name="breeamModel">BreeamTemplateModel object which details all the initail value inserted in to breeam table</param>
        /// <returns></returns>
        public async Task<bool> InsertBreeamTimeModel(int timeIdIn, BreeamTemplateModel breeamModel)
        {
            try
            {
                string query = "INSERT INTO tblBREEAM "
                    + "(time_id_in, journey_type_id, fuel_type_id, mileage_in, postcode_in, car_reg, travel_time_in) VALUES (?, ?, ?, ?, ?, ?, ?)";

                // The template's mileage, postcode and travel_time go to the _in columns;
                // UpdateBreeamTimeModel later writes the same fields to the _out columns.
                int x = await databaseAsync.ExecuteAsync(query, timeIdIn, breeamModel.journey_type_id, breeamModel.fuel_type_id, breeamModel.mileage,
                    breeamModel.postcode, breeamModel.car_reg, breeamModel.travel_time);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// To update breeam table based on time_id_in and passing BreeamTemplateModel also pass time_id_out
        /// </summary>
        /// <param name="timeIdIn">time_id_in: Time log id for sigin and will be used to identify the appropriate breeam row</param>
        /// <param name="timeIdOut">time_id_out: Time log id for signout this will be updated into row identified by time_id_in</param>
        /// <param name="breeamModel">BreeamTemplateModel object with values to update breeam rows</param>
        /// <returns></returns>
        public async Task<bool> UpdateBreeamTimeModel(int timeIdIn, int timeIdOut, BreeamTemplateModel breeamModel)
        {
            try
            {
                // The row is found by time_id_in. The sign-out values overwrite journey_type_id
                // and fuel_type_id and fill the _out columns, leaving the _in values as inserted.
                string query = "UPDATE tblBREEAM SET time_id_out = ?, journey_type_id = ?, fuel_type_id = ?, mileage_out = ?, postcode_out = ?, travel_time_out= ? WHERE time_id_in = ?";

                int x = await databaseAsync.ExecuteAsync(query, timeIdOut, breeamModel.journey_type_id, breeamModel.fuel_type_id, breeamModel.mileage, breeamModel.postcode, breeamModel.travel_time, timeIdIn);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        /**
         * \brief functionality to get default (visit_id) visit_type_id
         * 
         * \return int visit_type_id, or -1 if none found
         * 
         * */
        public async Task<int> GetDefaultVisitTypeId()
        {
            // -1 stands for no active default visit type or a failed query.
            VisitTypesTable model = await GetDefaultVisitType();
            if (model != null)
            {
                return model.visit_type_id;
            }
            return -1;
        }

        public async Task<VisitTypesTable> GetDefaultVisitType()
        {
            try
            {
                // With several active defaults, the first by visit_name is returned.
                string query = "SELECT * FROM tblVisitTypes WHERE is_active = 1 AND is_default = 1 ORDER BY visit_name";

                List<VisitTypesTable> list = await databaseAsync.QueryAsync<VisitTypesTable>(query);
                if (list != null && list.Count > 0) return list[0];
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        internal async Task<bool> UpdateUserByPhoto(int userId, byte[] photo)
        {
            try
            {
                string query = "UPDATE tblUsers SET photo = ? WHERE user_id = ?";
                // Stores the image bytes as given; false when no user has the id.
                int x = await databaseAsync.ExecuteAsync(query, photo, userId);
                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<UserModel> GetLastInsertedRowInUserTable(UserModel userModel)
        {
            try
            {
                // Finds the newest user matching all seven fields by ordering on user_id
                // descending; hex_user_guid carries the GUID as hex text. A null field in
                // userModel binds as NULL, and '=' never matches NULL in SQL, so no row is found
                // in that case.
                string query = "SELECT *, hex(user_guid) AS hex_user_guid FROM tblUsers WHERE first_name = ? AND last_name = ? AND mobile = ? AND supplier_id = ? AND user_type_id = ? AND trade_id = ? AND visit_type_id = ? order by user_id DESC ";

                List<UserModel> user = await databaseAsync.QueryAsync<UserModel>(query, userModel.first_name,
                    userModel.last_name, userModel.mobile, userModel.supplier_id, userModel.user_type_id,
                    userModel.trade_id, userModel.visit_type_id);

                return user.Count > 0 ? user[0] : null;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<ObservableCollection<OperativeDetailModel>> FindOperatives(string searchData = null, bool isSignInDetail = false, bool isEditUser = false)
        {
            List<OperativeDetailModel> signInUserArrayList = new List<OperativeDetailModel>();
            // The cut-off is computed only when sign-in details are wanted; otherwise an empty
            // string goes to the query builder.
            string timeOut = "";
            if (isSignInDetail)
            {
                var maxWorkingHours = await GetMaxWorkingHours();
                timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);
            }

            string query = QueryConstants.FindOperativesQuery(searchData, timeOut, isEditUser);
            try
            {
                signInUserArrayList = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            // Always wraps a list, so an empty collection covers both no match and a failed query.
            return new ObservableCollection<OperativeDetailModel>(signInUserArrayList);
        }

        public async Task<List<TableFPSensorUsers>> GetAllTableFPSensorUsers()
        {
            try
            {
                // All sensor user rows; null on failure.
                string query = "SELECT * FROM tblFPSensor_Users";

                List<TableFPSensorUsers> fpUser = await databaseAsync.QueryAsync<TableFPSensorUsers>(query);

                return fpUser;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        public async Task<OperativeDetailModel> GetCardNumberFromUserId(int userId)
        {
            try
            {
                // QueryConstants builds the statement with the user id in its text; the first row
                // is returned, or null when there is none.
                string query = QueryConstants.CSCSQueries.QueryCardNumberFromUserIdForDualAuth(userId);

                var list = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
                return list.Count > 0 ? list[0] : null;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }
        /**
        * \brief functionality to get user from fingerprint sensor id
        * \param string sensorId
        * \param bool isSignInOrOut
        * \return OperativeDetailModel - user
        * */
        public async Task<OperativeDetailModel> GetUserFromFingerprint(string sensorId, bool isSignInOrOut)
        {
            try
            {
                // The cut-off is passed with the sensor id and the sign-in/out flag to the
                // fingerprint query builder.
                int maxWorkingHours = await GetMaxWorkingHours();
                string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);

                string query = QueryConstants.FingerPrintQueries.GetUserDetailQueryFromFp(sensorId, timeOut, isSignInOrOut);
                List<OperativeDetailModel> list = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
                return list.Count > 0 ? list[0] : null;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        public async Task<bool> IsFingerprintAvailableInSensor(int userId)
        {
            try
            {
                // By fingerprint unique id from sensor
                List<SensorIDQueryResult> result = await databaseAsync.QueryAsync<SensorIDQueryResult>("SELECT fp.ID FROM tblFPSensor_Users fp LEFT JOIN tblUsers u on u.user_guid = fp.user_guid WHERE u.user_id = ? LIMIT 1", userId);

                // Only sensor rows whose user_guid matches the user pass the WHERE on u.user_id.
                // The user has a fingerprint when the first such row's ID is positive; no row
                // gives false.
                if (result.Count < 1)
                {
                    return false;
                }

                return result.FirstOrDefault().ID > 0 ? true : false;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        public async Task<int> SaveEvacuationInfoAndGetEvacuationId()
        {
            // -1 is returned when the insert changes nothing, the re-read finds no row, or
            // anything throws.
            int evacuationId = -1;

            try
            {
                List<EvacuationTable> selectResult = new List<EvacuationTable>();
                EvacuationRepository evacuation = EvacuationRepository.GetInstance();
                AppSettingsRepository application = AppSettingsRepository.GetInstance();

                string evacuationDate = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss");
                string insertQuery = "INSERT INTO tblEvacuation (evac_type_id, device_id, location_id, evac_date, evac_signature, user_id) VALUES (?, ?, ?, ?, ?, ?)";
                // Reads the evacuation type, signature and authorising user from
                // EvacuationRepository, and the device and location from AppSettingsRepository.
                // LocationDetails must already be set by SetLocationDetails; otherwise the null
                // dereference is caught and -1 is returned.
                int result = await databaseAsync.ExecuteAsync(insertQuery, evacuation.EvacuationTypeId, application.DeviceID, application.LocationDetails.location_id, evacuationDate, evacuation.EvacAuthUserSignature, evacuation.EvacAuthUserId);
                if (result > 0)
                {
                    // The new id is recovered by re-reading on user_id and evac_date, which has
                    // one-second precision, so two evacuations by the same user within one second
                    // resolve to whichever row the query returns first.
                    string selectQuery = "SELECT * FROM tblEvacuation WHERE user_id = ? AND evac_date = ?";
                    selectResult = await databaseAsync.QueryAsync<EvacuationTable>(selectQuery, evacuation.EvacAuthUserId, evacuationDate);
                    EvacuationTable evacuationResult = selectResult.FirstOrDefault();
                    if (evacuationResult != null) evacuationId = evacuationResult.evac_id;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return evacuationId;
        }

        public async Task<bool> InsertEvacuationUser(int evacuationId, int userId)
        {
            try
            {
                string query = "INSERT INTO tblEvacuationUsers(evac_id, user_id) VALUES (?, ?)";
                // Links one user to the evacuation; a separate insert per user, with no check for
                // duplicates.
                int result = await databaseAsync.ExecuteAsync(query, evacuationId, userId);
                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        public async Task<int> GetClientsCount()
        {
            try
            {
                // -1 signals failure, distinct from 0 for an empty table.
                string query = "SELECT COUNT(*) as Count FROM tblClients";

                List<TotalCountQueryResult> result = await databaseAsync.QueryAsync<TotalCountQueryResult>(query);

                if (result != null && result.Count > 0)
                {
                    return result[0].Count;
                }
                return 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return -1;
        }

        public async Task<int> GetLocationsCount()
        {
            try
            {
                // Same convention as GetClientsCount: 0 for no locations, -1 for a failure.
                string query = "SELECT COUNT(*) as Count FROM tblLocations";

                List<TotalCountQueryResult> result = await databaseAsync.QueryAsync<TotalCountQueryResult>(query);

                if (result != null && result.Count > 0)
                {
                    return result[0].Count;
                }
                return 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return -1;
        }

        internal async Task<List<OperativeDetailModel>> GetUsersValidCardsAsync(int userId)
        {
            try
            {
                // Only a general catch here: any failure gives null, while an empty list means the
                // user has no valid cards.
                string query = QueryConstants.CSCSQueries.QueryGetValidCardByUserId(userId);
                List<OperativeDetailModel> list = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
                return list;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        internal async Task<bool> DeactivateUserCards(int userId)
        {
            try
            {

                // QueryConstants builds the statement with the user id in its text; true when at
                // least one card row changed.
                string query = QueryConstants.CSCSQueries.InvalidateCardByUserId(userId);
                int affectedRow = await databaseAsync.ExecuteAsync(query);

                return affectedRow > 0;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<List<OperativeDetailModel>> IsCardValid(string cardNumber)
        {
            try
            {
                // Returns every operative row the builder's query yields for the card number; null
                // only on failure.
                string query = QueryConstants.CSCSQueries.QueryUserCardValid(cardNumber);
                List<OperativeDetailModel> list = await databaseAsync.QueryAsync<OperativeDetailModel>(query);
                return list;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        internal async Task<OperativeDetailModel> GetRegisteredCardNumberHolders(string cardNumber, bool isEnroll, bool includeInactive = false)
        {
            // Starts as an empty model. It is replaced by the single match, or returned with
            // IsNotValid set when several users hold the card.
            OperativeDetailModel user = new OperativeDetailModel();
            try
            {
                // The cut-off is used only by the sign-in/out query; the enrolment query ignores
                // it.
                int maxWorkingHours = await GetMaxWorkingHours();
                string timeOut = AppDateTime.GetLessDateTimeFromCurrent(maxWorkingHours);

                string query = "";

                // isEnroll selects the enrolment lookup; otherwise the sign-in/out lookup with the
                // working-hours cut-off is used. includeInactive is passed to both.
                if (isEnroll)
                {
                    query = QueryConstants.CSCSQueries.GetUserDetailQueryFromCSCSCard(cardNumber, includeInactive);
                }
                else
                {
                    query = QueryConstants.CSCSQueries.QueryUserSignInOutQueryFromCSCSCard(cardNumber, timeOut, includeInactive);
                }

                List<OperativeDetailModel> users = await databaseAsync.QueryAsync<OperativeDetailModel>(query);

                // 0 rows gives null, 1 row goes on to the validity check below, and more than 1
                // row gives a model with only IsNotValid set.
                if (users == null || users.Count == 0)
                {
                    return null;
                }
                else if (users != null && users.Count == 1)
                {
                    user = users[0];
                }
                else if (users != null && users.Count > 1)
                {
                    user.IsNotValid = true;
                    return user;
                }

                bool isCSCSTokenValid = true;

                // Check if CSCS Token has valid date range and it is valid, else make it invalid so that operative can be enrolled
                if (!string.IsNullOrEmpty(user.valid_from) && !string.IsNullOrEmpty(user.valid_to))
                {
                    // All three dates are normalised to midnight and compared strictly at both
                    // ends, so a card whose valid_from or valid_to is today counts as outside its
                    // range. A card with either date missing counts as in range.
                    string currentTime = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd 00:00:00.0000000");
                    string strDateFrom = AppDateTime.GetFormatedDateTimeString(user.valid_from, "yyyy-MM-dd 00:00:00.0000000");
                    string strDateTo = AppDateTime.GetFormatedDateTimeString(user.valid_to, "yyyy-MM-dd 00:00:00.0000000");

                    if (DateTime.Parse(currentTime) > DateTime.Parse(strDateFrom) && DateTime.Parse(currentTime) < DateTime.Parse(strDateTo))
                    {
                        isCSCSTokenValid = true;
                    }
                    else
                    {
                        isCSCSTokenValid = false;
                    }
                }
                else
                {
                    isCSCSTokenValid = true;
                }

                // isNotExpiredAndActive is set only for an active token (isTokenActive 1) that is
                // within its dates; otherwise it keeps the model's default.
                if (user.isTokenActive == 1 & isCSCSTokenValid)
                {
                    user.isNotExpiredAndActive = true;
                }

            }
            catch (Exception e)
            {
                // Any exception, including a date that fails to parse, gives null.
                Logging.LogException(e);
                return null;
            }
            return user;
        }

        public async Task<bool> GetRegisteredUserQualifications(string cardNumber)
        {
            // Substring match: the card number is wrapped in '%', so any qualification_refid
            // containing it counts. There is no try here, so database errors reach the caller.
            string query = " SELECT user_id FROM tblUserQualifications as c WHERE c.qualification_refid like ?";

            List<int> userIds = await databaseAsync.QueryAsync<int>(query, "%" + cardNumber + "%");
            return userIds.Count > 0;
        }

        internal async Task<bool> UpdateMobile(int userId, string stringParams)
        {
            try
            {
                // stringParams is inserted as the SET list exactly as given; only user_id is
                // bound.
                string query = "UPDATE tblUsers SET " + stringParams + " WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> UpdateSupplier(int userId, int supplierId)
        {
            try
            {
                // Moves the user to another supplier; false when no user has the id.
                string query = "UPDATE tblUsers SET supplier_id = ? WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, supplierId, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> UpdateUserType(int userId, int userTypeId)
        {
            try
            {
                string query = "UPDATE tblUsers SET user_type_id = ? WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, userTypeId, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<List<AddressModel>> GetAllAddresCountries()
        {
            try
            {
                // The client id from LocalPropertiesStorage is formatted into the text. An empty
                // list is returned on failure as well as when nothing matches.
                string query = "SELECT * FROM tblAddressCountries WHERE client_id=" + LocalPropertiesStorage.GetClientId();

                var data = await databaseAsync.QueryAsync<AddressModel>(query);

                return data;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return new List<AddressModel>();
        }

        internal async Task<bool> UpdateTradeType(int userId, int tradeId)
        {
            try
            {
                // Same single-column update pattern as the supplier and user-type methods.
                string query = "UPDATE tblUsers SET trade_id = ? WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, tradeId, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        internal async Task<bool> UpdateUserPhoto(int userId, byte[] photo)
        {
            try
            {
                string query = "UPDATE tblUsers SET photo = ? WHERE user_id = ?";
                int x = await databaseAsync.ExecuteAsync(query, photo, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return false;
        }

        public async Task<bool> UpdateUserFingerprintTemplate(int userTokenId, int tokenNumber, int revisionNo, byte[] tokenData)
        {
            try
            {
                // Replaces the token's data, number and revision together in one statement,
                // addressed by user_token_id.
                string query = "UPDATE tblUserTokens SET token_data = ?, token_number = ?, revision_no = ? WHERE user_token_id = ?";

                int result = await databaseAsync.ExecuteAsync(query, tokenData, tokenNumber, revisionNo, userTokenId);

                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }


        /* Only one token of a token type is allowed, other tokens are to be inactive.
        * MakeTokensInactiveIfExist -> Make other tokens of the given token type inactive before a new token is enrolled.
        */
        public async Task<bool> MakeTokensInactiveIfExist(int userId, int tokenTypeId)
        {
            try
            {
                string query = "UPDATE tblUserTokens SET is_active = 0  WHERE user_id = ? AND token_type_id = ?";
                // The affected-row count is ignored, so true is returned even when the user had no
                // tokens of that type.
                await databaseAsync.ExecuteAsync(query, userId, tokenTypeId);

                return true;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        public async Task<bool> AddMifareToken(MifareClassicCardModel mifareCard, int userId, int enrolledDeviceId)
        {
            // Uses the literal token type 53, the same value SubstituteOrCreateMifareToken
            // deactivates, and the card's Pin as token_number. It goes through InsertData, so
            // every mapped property of the model is inserted.
            var model = new UserTokensTable()
            {
                user_id = userId,
                is_active = 1,
                revision_no = 1,
                token_type_id = 53,
                enrolled_device_id = enrolledDeviceId,
                token_number = mifareCard.Pin
            };

            // InsertData catches its own errors, so false here means the insert failed or added no
            // row.
            var result = await dbManager.InsertData<UserTokensTable>(model);

            return result;
        }

        public async Task<bool> AddFacialRecognitionToken(byte[] faceTemplate, int userId, int enrolledDeviceId)
        {
            // The face template goes into token_data through InsertUserTokens, which leaves
            // token_number at its default.
            var model = new TableUserTokens()
            {
                user_id = userId,
                is_active = 1,
                revision_no = 1,
                token_type_id = TokenTypes.FacialRecognitionToken,
                enrolled_device_id = enrolledDeviceId,
                token_data = faceTemplate
            };

            var result = await InsertUserTokens(model);

            return result;
        }

        public async Task<bool> SubstituteOrCreateMifareToken(MifareClassicCardModel mifareCard, int userId, int enrolledDeviceId)
        {
            // Deactivation runs first so that only the new token stays active, and the insert runs
            // only when deactivation did not throw. A failed insert leaves the earlier tokens
            // inactive.
            var result = await MakeTokensInactiveIfExist(userId, 53);
            if (result) result = await AddMifareToken(mifareCard, userId, enrolledDeviceId);
            return result;
        }

        public async Task<bool> SubstituteOrCreateFacialRecognitionToken(byte[] faceTemplate, int userId, int enrolledDeviceId)
        {
            // Same two-step replacement for the facial-recognition token type.
            var result = await MakeTokensInactiveIfExist(userId, TokenTypes.FacialRecognitionToken);
            if (result) result = await AddFacialRecognitionToken(faceTemplate, userId, enrolledDeviceId);
            return result;
        }

        public async Task<int> GetQualificationAuthID()
        {
            try
            {
                // Matches an active authority whose name contains the literal text. The LEFT JOIN
                // with tblDevices does not filter rows, so a match from any client can be
                // returned; -1 when there is none or on failure.
                string query = "SELECT QA.qualification_auth_id as ID FROM tblQualificationAuthorities AS QA " +
                    "LEFT JOIN tblDevices AS D ON D.client_id = QA.client_id " +
                    " WHERE QA.qualification_auth_name like '%CSCS%' AND QA.is_active = 1";

                List<IDQueryResult> qualificationAuthID = await databaseAsync.QueryAsync<IDQueryResult>(query);

                if (qualificationAuthID != null && qualificationAuthID.Count > 0)
                {
                    return qualificationAuthID[0].ID;
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return -1;
        }

        public async Task<List<UserQualificationsModel>> GetUserQualifications(int userId, int validDateInterval, bool getArchived, bool hasNoExpiredQualification = false)
        {
            try
            {
                string query = "";
                List<UserQualificationsModel> userQualificationsList = new List<UserQualificationsModel>();

                // Today as 'yyyy-MM-dd' is compared with qualification_enddate as text.
                string currentDate = AppDateTime.GetCurrentDateTimeString(DateTime.Now, "yyyy-MM-dd");

                query = "SELECT uq.qualification_list_id,uq.is_archived, uq.qualification_enddate, q.qualification_name FROM tblUserQualifications as uq " +
                    "JOIN tblQualifications as q ON uq.qualification_list_id = q.qualification_list_id WHERE uq.user_id = ?";

                // Archived qualifications are excluded unless getArchived is set.
                if (!getArchived)
                {
                    query += " AND uq.is_archived = 0";
                }

                // Two modes. By default only qualifications that ended before today are returned.
                // With hasNoExpiredQualification set, those whose end date lies between today and
                // the date from GetLessDayDateTimeFromCurrent(validDateInterval), both inclusive,
                // are returned. validDateInterval is ignored in the first mode.
                if (!hasNoExpiredQualification)
                {
                    query += " AND uq.qualification_enddate < ? ";

                    userQualificationsList = await databaseAsync.QueryAsync<UserQualificationsModel>(query, userId, currentDate);
                }
                else
                {
                    string validDate = AppDateTime.GetLessDayDateTimeFromCurrent(validDateInterval);

                    query += " AND uq.qualification_enddate >= ?  AND uq.qualification_enddate <= ?";

                    userQualificationsList = await databaseAsync.QueryAsync<UserQualificationsModel>(query, userId, currentDate, validDate);
                }

                return userQualificationsList;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return null;
        }

        public async Task<int> GetLatestTimeLogIdByUserId(int userId)
        {
            try
            {
                // The highest time_id for the user; 0 when the user has no logs or the query
                // fails.
                string query = "SELECT tl.time_id FROM tblTimeLogs as tl WHERE user_id = ? " +
                    "ORDER BY tl.time_id DESC LIMIT 1";

                List<TimeLogsModel> result = await databaseAsync.QueryAsync<TimeLogsModel>(query, userId);

                if (result.Count == 0)
                    return 0;

                return result.First().time_id;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return 0;
        }
        /**
         * \brief functionality to get string of global device setting
         * 
         * \return string
         * */
        private async Task<string> GetGlobalConfigSettings()
        {
            try
            {
                // The client id and device model id come from LocalPropertiesStorage, where
                // SetDeviceSettingsToRepository saves them, and are formatted into the text. An
                // empty string is returned when no row matches or on failure.
                string query = "SELECT settings.global_config_settings FROM tblDeviceConfig as settings " +
                    " WHERE settings.client_id = " + LocalPropertiesStorage.GetClientId() +
                    " AND settings.device_model_id= " + LocalPropertiesStorage.GetDeviceModelId();

                List<DeviceGlobalConfigModel> globalSettings = await databaseAsync.QueryAsync<DeviceGlobalConfigModel>(query);

                if (globalSettings != null && globalSettings.Count > 0)
                    return globalSettings[0].global_config_settings;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return "";
        }

        /**
        * \brief To get IDF verification Api and subscription key
        * 
        * \param void
        * 
        * \return void
        */
        public async Task GetVerficationServerURLAndAPIKey()
        {
            try
            {
                //identity manager api base url and subscription key are in the Device table
                //set this url and subscription key in repository
                string query = "SELECT * FROM tblDevices WHERE device_id = ?";

                // Both values come from the device row whose id was saved in
                // LocalPropertiesStorage. With no such row, FirstOrDefault gives null, the
                // dereference throws, and the repository keeps its previous values.
                var x = await databaseAsync.QueryAsync<DeviceModel>(query, LocalPropertiesStorage.GetDeviceId());

                AppSettingsRepository.GetInstance().VerificationAPI = x.FirstOrDefault().ws_api;
                AppSettingsRepository.GetInstance().VerificationKey = x.FirstOrDefault().ws_subscription_key;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        /**
        * \brief To get IDF verification status based on verification id
        * 
        * \param verificationId
        * 
        * \return UserEmailMobileVerificationStatusModel
        */
        internal async Task<UserEmailMobileVerificationStatusModel> GetUsersForMobileAndEmailVerificationsStatus(int? verificationId)
        {
            try
            {
                string query = "SELECT * FROM tblUserVerificationStatus WHERE verification_status_id = ?";

                // A null verificationId binds as NULL, which matches no row, so null is returned.
                var userList = await databaseAsync.QueryAsync<UserEmailMobileVerificationStatusModel>(query, verificationId);

                if (userList != null && userList.Count > 0)
                    return userList.FirstOrDefault();
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        /**
        * \brief To get Client Credits Limit For Email Verification and Mobile Verification
        * 
        * \param void
        * 
        * \return ClientsModel
        */
        internal async Task<ClientsModel> GetClientCreditLimits()
        {
            try
            {
                string query = "SELECT * FROM tblClients WHERE client_id = ?";

                // The client is the one whose id SetDeviceSettingsToRepository saved; null when no
                // row matches or on failure.
                var clientData = await databaseAsync.QueryAsync<ClientsModel>(query, LocalPropertiesStorage.GetClientId());

                if (clientData != null && clientData.Any())
                {
                    return clientData.FirstOrDefault();
                }
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return null;
        }

        internal async Task<bool> DeleteUserData(int userId)
        {
            try
            {
                // This statement deletes only the tblUsers row; rows keyed by user_id in other
                // tables are not changed here.
                string query = "DELETE FROM tblUsers WHERE user_id = ? ";
                int x = await databaseAsync.ExecuteAsync(query, userId);

                return x > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
        * \brief functionality to update software management version,hash string and url in device table
        * \param int device id
        * \param string software version
        * \param string software version url encrypt
        * \param string software version app secret
        * \param string software version api token
        * \return bool
        */
        public async Task<bool> UpdateSoftwareInformation(int deviceId, string software_version, string software_version_url_encrypt, string software_app_secret, string software_user_api_token)
        {
            try
            {
                string query = "UPDATE tblDevices SET " +
                    "software_version = ?, software_version_url_encrypt = ?," +
                     "software_app_secret = ?, software_user_api_token = ? WHERE device_id = ?";

                // Version, encrypted URL, app secret and API token are written together for the
                // given device only, and the outcome is logged before it is returned.
                int result = await databaseAsync.ExecuteAsync(query, software_version, software_version_url_encrypt,
                    software_app_secret, software_user_api_token, deviceId);

                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> UpdateSoftwareInformation: Is device version information updated = " + (result > 0));
                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
        * \brief functionality to update software management check date in device table
        * \param int deviceid
        * \return bool
        */
        public async Task<bool> UpdateSoftwareCheckDate(int deviceId)
        {
            try
            {
                string query = "UPDATE tblDevices SET software_check_date = ? WHERE device_id = ?";

                // Stamps the current time as 'yyyy-MM-dd HH:mm:ss'; false when no device has the
                // id.
                int result = await databaseAsync.ExecuteAsync(query, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"),
                     deviceId);

                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> UpdateSoftwareCheckDate: Is device software check date updated = " + (result > 0));
                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }

        /**
      * \brief functionality to update software management installed date in device table
      * \param int deviceid
      * \return bool
      */
        public async Task<bool> UpdateSoftwareInstalledDate(int deviceId)
        {
            try
            {
                string query = "UPDATE tblDevices SET software_installed_date = ? WHERE device_id = ?";

                // Same stamping as the check date, written to software_installed_date for the
                // given device.
                int result = await databaseAsync.ExecuteAsync(query, AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss"),
                     deviceId);

                LocalPropertiesStorage.WriteInLocalLog("DatabaseManager -> UpdateSoftwareInstalledDate: Is device software check date updated = " + (result > 0));
                return result > 0;
            }
            catch (SQLiteException ex)
            {
                Logging.LogException(ex);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            return false;
        }
    }
}
