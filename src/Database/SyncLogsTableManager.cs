/*
 * Provides a process-wide singleton that reads and writes tblDeviceSyncLogs through the SQLite
 * connection taken from DatabaseManager. GetInstance must run first, because it sets the static
 * connection every other method uses. The data methods log caught exceptions and return false,
 * null or an empty list instead, so callers see failure only through the return value.
 * DeleteOldRows trims the table to the ten newest rows by log_id, the same ten GetAllRows returns.
 */
using Syrovex.Database.Tables;
using Syrovex.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrovex.Database
{
    public class SyncLogsTableManager
    {
        /// <summary>
        /// The instance and the connection below are static, so they are shared by every holder of
        /// the instance.
        /// </summary>
        private static SyncLogsTableManager syncLogsTableManager;
        private static SQLiteAsyncConnection databaseAsync;

        /// <summary>
        /// The table is created on first use, and is there before the first query runs.
        /// </summary>
        internal static SyncLogsTableManager GetInstance()
        {
            if (syncLogsTableManager == null)
            {
                LocalPropertiesStorage.WriteInLocalLog("SyncLogsTableManager -> GetInstance -> Creating SQLiteAsyncConnection");
                syncLogsTableManager = new SyncLogsTableManager();
                databaseAsync = DatabaseManager.GetInstance().GetSQLiteAsyncConnection;
                databaseAsync.CreateTableAsync<DeviceSyncLogTable>().GetAwaiter().GetResult();
            }
            return syncLogsTableManager;
        }

        /// <summary>
        /// Resets both static fields, so the next GetInstance fetches the connection from
        /// DatabaseManager again and reruns CreateTableAsync. Although this is an instance method,
        /// it clears state shared by all holders.
        /// </summary>
        internal void ClearInstance()
        {
            if (syncLogsTableManager != null)
            {
                LocalPropertiesStorage.WriteInLocalLog("SyncLogsTableManager -> ClearInstance ->  Clearing instances of syncLogsTableManager");
                databaseAsync = null;
                syncLogsTableManager = null;
            }
        }
        public async Task<bool> InsertRow(DeviceSyncLogTable deviceSyncLogTable)
        {
            try
            {
                int val = await databaseAsync.InsertAsync(deviceSyncLogTable);
                LocalPropertiesStorage.WriteInLocalLog("InsertRow : SyncStart :" + deviceSyncLogTable.sync_start_time + " SyncStatus = " + deviceSyncLogTable.sync_status);
                // InsertAsync returns the number of rows added, so any value above zero counts as
                // success.
                return val > 0;
            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            return false;
        }

        /// <summary>
        /// Returns the row with the highest log_id, which with AutoIncrement is the most recent
        /// insert. Returns null when the table is empty or the query fails.
        /// </summary>
        public async Task<DeviceSyncLogTable> GetLastRow()
        {
            DeviceSyncLogTable deviceSyncLogsModel = null;
            try
            {
                string query = "SELECT * FROM tblDeviceSyncLogs ORDER BY log_id DESC LIMIT 1";
                List<DeviceSyncLogTable> deviceSyncLogsRows = await databaseAsync.QueryAsync<DeviceSyncLogTable>(query);
                if (deviceSyncLogsRows != null && deviceSyncLogsRows.Count > 0)
                {
                    deviceSyncLogsModel = deviceSyncLogsRows[0];
                }
                return deviceSyncLogsModel;
            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            return deviceSyncLogsModel;
        }

        public async Task<DeviceSyncLogTable> FindRow(int id)
        {
            DeviceSyncLogTable deviceSyncLogsModel = null;
            try
            {
                string query = "SELECT * FROM tblDeviceSyncLogs WHERE log_id = ?";
                // The id is bound as a query parameter; null is returned when no row has that
                // log_id.
                List<DeviceSyncLogTable> deviceSyncLogsRows = await databaseAsync.QueryAsync<DeviceSyncLogTable>(query, id);
                if (deviceSyncLogsRows != null && deviceSyncLogsRows.Count > 0)
                {
                    deviceSyncLogsModel = deviceSyncLogsRows[0];
                }
                return deviceSyncLogsModel;
            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            return deviceSyncLogsModel;
        }

        public async Task<List<DeviceSyncLogTable>> GetAllRows()
        {
            List<DeviceSyncLogTable> deviceSyncLogsList = new List<DeviceSyncLogTable>();
            try
            {
                // Returns up to the ten newest rows, newest first. On error, the empty list
                // created above is returned.
                string query = "SELECT * FROM tblDeviceSyncLogs ORDER BY log_id DESC LIMIT " + 10.ToString();
                deviceSyncLogsList = await databaseAsync.QueryAsync<DeviceSyncLogTable>(query);

            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            return deviceSyncLogsList;
        }

        internal async Task<bool> UpdateRow(DeviceSyncLogTable deviceSyncLogTable)
        {
            try
            {
                LocalPropertiesStorage.WriteInLocalLog("Updating row of syncLogsTableManager");
                // UpdateAsync matches on the primary key, so the row passed in must carry the
                // log_id of a stored row; zero affected rows gives false.
                int noOfRowsAffected = await databaseAsync.UpdateAsync(deviceSyncLogTable);
                return noOfRowsAffected > 0;
            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            return false;
        }

        /// <summary>
        /// Reads every row newest first and deletes all rows after the tenth; with 13 rows, indexes
        /// 10 to 12, the three oldest, are removed. The result reflects only the last delete and is
        /// false with ten rows or fewer. Only SQLiteException and ArgumentOutOfRangeException are
        /// caught here, so other exceptions reach the caller.
        /// </summary>
        internal async Task<bool> DeleteOldRows()
        {
            bool isDeleted = false;
            try
            {
                string query = "SELECT * FROM tblDeviceSyncLogs ORDER BY log_id DESC";
                List<DeviceSyncLogTable> deviceSyncLogsList = await databaseAsync.QueryAsync<DeviceSyncLogTable>(query);
                if (deviceSyncLogsList != null && deviceSyncLogsList.Count > 10)
                {
                    for (int index = 10; index < deviceSyncLogsList.Count; ++index)
                    {
                        int noOfRowsAffected = await databaseAsync.DeleteAsync(deviceSyncLogsList[index]);
                        isDeleted = noOfRowsAffected > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                ex.LogException();
            }
            catch (ArgumentOutOfRangeException ex)
            {
                ex.LogException();
            }
            return isDeleted;
        }
    }
}
