/*
 * Reads and edits arbitrary SQLite tables by name through SQLitePCL raw calls, filling UIModel
 * objects and writing their edits back. Instance methods share one connection opened in the
 * constructor and two caches: the column layout of the last table passed to GetUIModel, and the
 * prepared single-row select used by LoadSingleRow. A typical flow is ListTablesInDB, then
 * ReadRowIDs (which calls GetUIModel), then LoadSingleRow per row id, then SaveUIModel or
 * DeleteUIModel. The static methods open and close their own connection per call: they keep the
 * one-row z$sync_params settings table and summarise per-table changes for a sync id.
 * CheckReturnCode turns failing result codes into exceptions.
 */
using SQLitePCL;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


namespace Syrovex.Data
{
    using Syrovex.Models;

    /// <summary>
    /// Dispose must be called to finalize the cached select and close the connection the
    /// constructor opened.
    /// </summary>
    class SQLiteInterface : IDisposable
    {
        /// <summary>
        /// Connection opened by the constructor, used by every instance method and closed in
        /// Dispose.
        /// </summary>
        private sqlite3 _dbconn;
        /// <summary>
        /// Column layout of the last table GetUIModel read; it is rebuilt only when a different
        /// table name is asked for.
        /// </summary>
        private UIModel _referenceModel = null;

        public SQLiteInterface(string dbPath)
        {
            raw.sqlite3_open(dbPath, out _dbconn);
        }

        public void Dispose()
        {
            // The cached statement is finalized before closing because SQLite won't close a
            // connection that still has unfinalized statements; an error from finalize is
            // swallowed so the close still runs.
            if (select_row != null) { try { raw.sqlite3_finalize(select_row); } catch { } }
            if (_dbconn != null) raw.sqlite3_close(_dbconn);
        }

        /// <summary>
        /// Treats SQLITE_OK, SQLITE_DONE and SQLITE_ROW as success, so one check fits after
        /// prepare, after exec and after the last step of a read loop. Any other code throws with
        /// the connection's latest error message, which has to be read before another call on
        /// sqlite_db replaces it.
        /// </summary>
        static void CheckReturnCode(sqlite3 sqlite_db, int sqlite_return_code)
        {
            if (sqlite_return_code != raw.SQLITE_OK && sqlite_return_code != raw.SQLITE_DONE && sqlite_return_code != raw.SQLITE_ROW)
                throw new Exception("SQLite Exception: " + raw.sqlite3_errmsg(sqlite_db).utf8_to_string());
        }

        /// <summary>
        /// Brackets the name for use as an SQL identifier and doubles any ], e.g. a]b becomes
        /// [a]]b]; null gives [].
        /// </summary>
        static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Removes the trigger, index and table rows straight from sqlite_master. writable_schema
        /// has to be switched on first or SQLite rejects these deletes, and it is switched off
        /// again at the end.
        /// </summary>
        internal void DeleteEverythingInSQLiteDB()
        {
            int rc = raw.sqlite3_exec(_dbconn, "PRAGMA writable_schema = 1;");
            CheckReturnCode(_dbconn, rc);

            rc = raw.sqlite3_exec(_dbconn, "delete from sqlite_master where type = 'trigger';");
            CheckReturnCode(_dbconn, rc);

            rc = raw.sqlite3_exec(_dbconn, "delete from sqlite_master where type = 'index';");
            CheckReturnCode(_dbconn, rc);

            rc = raw.sqlite3_exec(_dbconn, "delete from sqlite_master where type = 'table';");
            CheckReturnCode(_dbconn, rc);

            rc = raw.sqlite3_exec(_dbconn, "PRAGMA writable_schema = 0;");
            CheckReturnCode(_dbconn, rc);
        }


        /// <summary>
        /// Opens its own connection, so no instance is needed. Returns user table names in name
        /// order, leaving out names that contain $, names that start with the sync prefix, and
        /// SQLite's internal sqlite_ tables.
        /// </summary>
        public static List<string> ListTablesInDB(string dbPath)
        {
            sqlite3 db;
            List<string> tables = new List<string>();
            raw.sqlite3_open(dbPath, out db);

            sqlite3_stmt selector;
            int rc = raw.sqlite3_prepare_v2(db, "SELECT name from sqlite_master WHERE type = 'table' AND name NOT LIKE '%$%' and name NOT LIKE 'zumero_%'and name NOT LIKE 'sqlite_%' ORDER BY name", out selector);
            CheckReturnCode(db, rc);
            // Steps until a result other than a row comes back; the check after the loop accepts
            // SQLITE_DONE and throws if an error ended the loop early.
            while ((rc = raw.sqlite3_step(selector)) == raw.SQLITE_ROW)
            {
                tables.Add(raw.sqlite3_column_text(selector, 0).utf8_to_string());
            }
            CheckReturnCode(db, rc);
            raw.sqlite3_close(db);
            return tables;
        }

        public UIModel GetUIModel(string tableName)
        {
            if (_referenceModel == null || _referenceModel.Table != tableName)
            {
                sqlite3_stmt colselector = null;
                int rc = raw.SQLITE_OK; ;
                rc = raw.sqlite3_prepare_v2(_dbconn, "pragma table_info('" + tableName?.Replace("'", "''") + "');", out colselector);
                CheckReturnCode(_dbconn, rc);
                int ii = 0;
                UIModel mod = new UIModel();
                while ((rc = raw.sqlite3_step(colselector)) == raw.SQLITE_ROW)
                {
                    mod.Table = tableName;

                    string colname = raw.sqlite3_column_text(colselector, 1).utf8_to_string();
                    // The z_rv column is skipped without advancing ii, so model indexes stay
                    // contiguous; LoadSingleRow shifts its indexes the same way to match.
                    if (colname == "z_rv")
                        continue;
                    string coltype = raw.sqlite3_column_text(colselector, 2).utf8_to_string();
                    int notnull = raw.sqlite3_column_int(colselector, 3);
                    // pk holds the column's 1-based position in the primary key, or 0 when the
                    // column isn't part of it, so for a composite key only the first key column
                    // equals 1.
                    int pk = raw.sqlite3_column_int(colselector, 5);
                    mod.SetColumnProperties(ii, colname, coltype, notnull == 1, pk == 1);
                    ii++;
                }
                raw.sqlite3_finalize(colselector);
                mod.NumberOfColumns = ii;
                _referenceModel = mod;
            }
            return _referenceModel.CreateNew();
        }


        /// <summary>
        /// Returns every row id of the table. They are ordered by the layout's primary key string
        /// when there is one, otherwise in whatever order SQLite returns them; GetUIModel is called
        /// first to learn that key.
        /// </summary>
        public ObservableCollection<long> ReadRowIDs(string tableName)
        {
            sqlite3_stmt selector = null;
            ObservableCollection<long> temp = new ObservableCollection<long>();
            UIModel reference = GetUIModel(tableName);
            int rc = raw.SQLITE_OK; ;
            string pk = reference.PrimaryKeyString();
            string orderby = " ORDER BY " + pk;
            // An empty key string would leave a bare ORDER BY, so the clause is dropped.
            if (pk == "") orderby = "";

            rc = raw.sqlite3_prepare_v2(_dbconn, string.Format("SELECT _ROWID_ from {0}{1};", QuoteIdentifier(tableName), orderby), out selector);
            CheckReturnCode(_dbconn, rc);
            try
            {
                while ((rc = raw.sqlite3_step(selector)) == raw.SQLITE_ROW)
                {
                    temp.Add(raw.sqlite3_column_int64(selector, 0));
                }
                CheckReturnCode(_dbconn, rc);
            }
            finally
            {
                try
                {
                    // Finalize runs even when a step fails, and anything it throws is swallowed so
                    // the original exception isn't replaced.
                    raw.sqlite3_finalize(selector);
                }
                catch { }
            }
            return temp;
        }

        /// <summary>
        /// Prepared for the table read last, then reused while later calls read the same table.
        /// </summary>
        sqlite3_stmt select_row = null;
        /// <summary>
        /// Table name that select_row was prepared for; it is compared on each call to decide
        /// whether to prepare again.
        /// </summary>
        string select_row_table = null;
        /// <summary>
        /// Reads one row by rowid into a fresh model from GetUIModel, reusing the cached prepared
        /// statement. If no row has that rowid the loop never runs, and the model comes back with
        /// RowID and values as CreateNew left them.
        /// </summary>
        public UIModel LoadSingleRow(string tableName, long rowid)
        {
            UIModel mod = GetUIModel(tableName);

            int rc = raw.SQLITE_OK;
            // prepare
            if (select_row == null || select_row_table != tableName)
            {
                // The statement text holds the table name, so another table needs its own query.
                if (select_row != null) raw.sqlite3_finalize(select_row);
                rc = raw.sqlite3_prepare_v2(_dbconn, string.Format("SELECT _ROWID_, * from {0} WHERE _ROWID_ = ?;", QuoteIdentifier(tableName)), out select_row);
                CheckReturnCode(_dbconn, rc);
                select_row_table = tableName;
            }
            // bind
            rc = raw.sqlite3_bind_int64(select_row, 1, rowid);
            CheckReturnCode(_dbconn, rc);
            // step
            try
            {
                // A rowid matches at most one row, so this loop runs at most once.
                while ((rc = raw.sqlite3_step(select_row)) == raw.SQLITE_ROW)
                {
                    mod.RowID = raw.sqlite3_column_int64(select_row, 0);
                    int colCount = raw.sqlite3_column_count(select_row);
                    mod.Table = tableName;
                    // Starts at 1 for the leading _ROWID_ column and grows by one for each z_rv
                    // column, so result column i maps to model column i - zrv_shift. For example,
                    // [_ROWID_, a, z_rv, b] puts a at 0 and b at 1, matching GetUIModel's
                    // numbering.
                    int zrv_shift = 1;
                    for (int i = 1; i < colCount; i++)
                    {
                        string colname = raw.sqlite3_column_name(select_row, i).utf8_to_string();
                        if (colname == "z_rv")
                        {
                            zrv_shift += 1;
                            continue;
                        }
                        int coltype = raw.sqlite3_column_type(select_row, i);
                        int colbytes = raw.sqlite3_column_bytes(select_row, i);

                        // load images
                        if (coltype == raw.SQLITE_BLOB && colbytes > 256)
                        {
                            // Blobs over 256 bytes are kept as raw bytes in ImageBytes, and the
                            // column's value becomes the marker "image". The model has a single
                            // ImageBytes, so with several such columns the last one wins; blobs of
                            // 256 bytes or less are read as text.
                            mod.ImageBytes = raw.sqlite3_column_blob(select_row, i).ToArray();
                            mod.SetColumnValue(i - zrv_shift, "image");
                        }
                        else
                        {
                            mod.SetColumnValue(i - zrv_shift, raw.sqlite3_column_text(select_row, i).utf8_to_string());
                        }
                    }
                    // Column count minus rowid minus any z_rv, e.g. 5 result columns with z_rv give 3
                    // model columns.
                    mod.NumberOfColumns = colCount - zrv_shift;
                    // Done after all values are set, so loading itself doesn't count as an edit
                    // for SaveUIModel.
                    mod.ResetDirtyState();
                }
                CheckReturnCode(_dbconn, rc);
            }
            finally
            {
                // Reset in finally so the cached statement can be bound and stepped again on the
                // next call, even after an error.
                raw.sqlite3_reset(select_row);
            }
            return mod;
        }

        /// <summary>
        /// A positive RowID means the row exists, and only edited columns are updated, one UPDATE
        /// per column inside a single transaction. Otherwise a new row is inserted holding only the
        /// dirty columns, and SQLite's column defaults fill the rest.
        /// </summary>
        public void SaveUIModel(UIModel mod)
        {
            if (mod.RowID > 0) // UPDATE
            {
                // build the UPDATE statement which only identifies the edited columns
                raw.sqlite3_exec(_dbconn, "BEGIN TRANSACTION");
                try
                {
                    var editedProps = mod.GetEditedProperties();
                    foreach (var prop in editedProps)
                    {
                        sqlite3_stmt updater = null;
                        // Each column gets its own prepared statement: the value is bound as
                        // parameter 1 and the rowid is written into the text.
                        int rc = raw.sqlite3_prepare_v2(_dbconn, "UPDATE " + QuoteIdentifier(mod.Table) + " SET " + QuoteIdentifier(prop.name) + " = ? WHERE _ROWID_ = " + mod.RowID.ToString(), out updater);
                        CheckReturnCode(_dbconn, rc);
                        this.BindStatementParam(updater, 1, mod, prop);

                        rc = raw.sqlite3_step(updater);
                        CheckReturnCode(_dbconn, rc);
                        raw.sqlite3_finalize(updater);
                    }
                    // All the column updates commit together.
                    raw.sqlite3_exec(_dbconn, "COMMIT");
                }
                catch
                {
                    // Any failure, such as a parse error in BindStatementParam, also undoes the
                    // column updates already made before the exception is rethrown.
                    raw.sqlite3_exec(_dbconn, "ROLLBACK");
                    throw;
                }
            }
            else // INSERT
            {
                // The column list and the placeholder list use the same dirty test, so their
                // counts match. For example, dirty name and city with a clean age give INSERT INTO
                // [t] ([name], [city]) VALUES (?, ?);. With no dirty column both lists are empty,
                // SQLite rejects the text at prepare, and CheckReturnCode throws.
                string INSERTstmt = "INSERT INTO " + QuoteIdentifier(mod.Table) + " (";
                bool firstparm = true;
                int dirtyCount = 0;
                for (int i = 0; i < mod.NumberOfColumns; i++)
                {
                    column_properties prop = mod.GetColumnProperties(i);
                    if (!prop.isDirty) continue;
                    dirtyCount++;
                    if (!firstparm) INSERTstmt = INSERTstmt + ", ";
                    firstparm = false;
                    INSERTstmt = INSERTstmt + QuoteIdentifier(prop.name);
                }
                INSERTstmt = INSERTstmt + ") VALUES (";
                firstparm = true;
                for (int i = 0; i < dirtyCount; i++)
                {
                    if (!firstparm) INSERTstmt = INSERTstmt + ", ";
                    firstparm = false;
                    INSERTstmt = INSERTstmt + "?";
                }
                INSERTstmt = INSERTstmt + ");";

                sqlite3_stmt inserter = null;
                int rc = raw.sqlite3_prepare_v2(_dbconn, INSERTstmt, out inserter);
                CheckReturnCode(_dbconn, rc);
                int bindIndex = 1;
                // Binds in the same column order as the list above, so bindIndex 1 goes with the
                // first dirty column.
                for (int i = 0; i < mod.NumberOfColumns; i++)
                {
                    column_properties prop = mod.GetColumnProperties(i);
                    if (!prop.isDirty) continue;

                    BindStatementParam(inserter, bindIndex, mod, prop);
                    bindIndex++;
                }

                rc = raw.sqlite3_step(inserter);
                CheckReturnCode(_dbconn, rc);
                raw.sqlite3_finalize(inserter);
            }
        }

        /// <summary>
        /// Chooses the binding from the declared column type, compared in lower case; the model's
        /// values are read as strings.
        /// </summary>
        private void BindStatementParam(sqlite3_stmt stmt, int paramIndex, UIModel mod, column_properties prop)
        {
            // Int and real types are bound as numbers; any other type (varchar(n), text(n), blob...)
            // is bound as text and stored with the column's affinity.
            if (prop.type.ToLower() == "text")
            {
                string value = "";
                value = (string)mod.GetValue(prop.propValue);
                raw.sqlite3_bind_text(stmt, paramIndex, value);
            }
            else if (prop.type.ToLower().Contains("int"))
            {
                // Types such as INTEGER and bigint land here. int.Parse accepts only 32-bit
                // values, so a larger integer string throws OverflowException even though the
                // value is bound as 64-bit.
                int value = int.Parse((string)mod.GetValue(prop.propValue));
                raw.sqlite3_bind_int64(stmt, paramIndex, value);
            }
            else if (prop.type.ToLower().Contains("real"))
            {
                // double.Parse follows the current culture's number format.
                double value = double.Parse((string)mod.GetValue(prop.propValue));
                raw.sqlite3_bind_double(stmt, paramIndex, value);
            }
            else
            {
                raw.sqlite3_bind_text(stmt, paramIndex, (string)mod.GetValue(prop.propValue));
            }
        }

        /// <summary>
        /// Deletes by rowid; a rowid that no longer exists deletes nothing and doesn't throw.
        /// </summary>
        internal void DeleteUIModel(UIModel mod)
        {
            int rc = raw.sqlite3_exec(_dbconn, "DELETE FROM " + QuoteIdentifier(mod.Table) + " WHERE _ROWID_ = " + mod.RowID.ToString());
            CheckReturnCode(_dbconn, rc);
        }

        //---------------------------------------------------------
        // SyncParams

        public static SyncParams LoadSyncParams(string dbPath)
        {
            // Opens its own connection and creates the settings table and tblFPSensor_Users if
            // they are missing, so loading works on a new database. With no settings row, the
            // SyncParams comes back as its constructor left it.
            sqlite3 db;
            raw.sqlite3_open(dbPath, out db);

            int rc = raw.sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS z$sync_params(url text, dbfile text, auth int, scheme text, username text);");
            CheckReturnCode(db, rc);
            rc = raw.sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS tblFPSensor_Users (ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, user_guid blob NOT NULL, revision_no INTEGER NOT NULL)");
            CheckReturnCode(db, rc);

            sqlite3_stmt selector;
            rc = raw.sqlite3_prepare_v2(db, "SELECT _ROWID_, url, dbfile, auth, scheme, username from z$sync_params;", out selector);
            CheckReturnCode(db, rc);
            SyncParams sp = new SyncParams();
            try
            {
                // Only the first row is read, so z$sync_params is used as a single-row table.
                if ((rc = raw.sqlite3_step(selector)) == raw.SQLITE_ROW)
                {
                    sp.RowID = raw.sqlite3_column_int(selector, 0);
                    sp.URL = raw.sqlite3_column_text(selector, 1).utf8_to_string();
                    sp.DBFile = raw.sqlite3_column_text(selector, 2).utf8_to_string();
                    // SaveSyncParams stores auth as 1 or 0; any other value reads as false.
                    sp.SendAuth = raw.sqlite3_column_int(selector, 3) == 1;
                    sp.Scheme = raw.sqlite3_column_text(selector, 4).utf8_to_string();
                    sp.User = raw.sqlite3_column_text(selector, 5).utf8_to_string();
                }
                CheckReturnCode(db, rc);
            }
            finally
            {
                try
                {
                    raw.sqlite3_finalize(selector);
                    raw.sqlite3_close(db);
                }
                catch { }
            }
            return sp;
        }

        /// <summary>
        /// A positive RowID, as set by LoadSyncParams, updates that row; otherwise a new row is
        /// inserted. The table creation is repeated so saving works on a database that was never
        /// loaded from.
        /// </summary>
        public static void SaveSyncParams(string dbPath, SyncParams p)
        {
            sqlite3 db;
            raw.sqlite3_open(dbPath, out db);

            int rc = raw.sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS z$sync_params(url text, dbfile text, auth int, scheme text, username text);");
            CheckReturnCode(db, rc);
            rc = raw.sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS tblFPSensor_Users (ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, user_guid blob NOT NULL, revision_no INTEGER NOT NULL)");
            CheckReturnCode(db, rc);

            sqlite3_stmt updater = null;
            try
            {
                if (p.RowID > 0)
                {
                    rc = raw.sqlite3_prepare_v2(db, "UPDATE [z$sync_params] SET url = ?, dbfile = ?, auth = ?, scheme = ?, username = ?  WHERE _ROWID_ = " + p.RowID.ToString(), out updater);
                    CheckReturnCode(db, rc);
                    raw.sqlite3_bind_text(updater, 1, p.URL);
                    raw.sqlite3_bind_text(updater, 2, p.DBFile);
                    raw.sqlite3_bind_int(updater, 3, p.SendAuth ? 1 : 0);
                    raw.sqlite3_bind_text(updater, 4, p.Scheme);
                    raw.sqlite3_bind_text(updater, 5, p.User);

                    rc = raw.sqlite3_step(updater);
                    CheckReturnCode(db, rc);
                }
                else
                {
                    rc = raw.sqlite3_prepare_v2(db, "INSERT INTO [z$sync_params] (url, dbfile, auth, scheme, username) VALUES (?, ?, ?, ?, ?)", out updater);
                    CheckReturnCode(db, rc);
                    raw.sqlite3_bind_text(updater, 1, p.URL);
                    raw.sqlite3_bind_text(updater, 2, p.DBFile);
                    raw.sqlite3_bind_int(updater, 3, p.SendAuth ? 1 : 0);
                    raw.sqlite3_bind_text(updater, 4, p.Scheme);
                    raw.sqlite3_bind_text(updater, 5, p.User);

                    rc = raw.sqlite3_step(updater);
                    CheckReturnCode(db, rc);
                }
            }
            finally
            {
                try
                {
                    // Finalize and close run whether or not the write succeeded.
                    if (updater != null) raw.sqlite3_finalize(updater);
                    raw.sqlite3_close(db);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a text summary of what sync syncid changed, one "table -- description" line per
        /// user table, using the same name filter as ListTablesInDB. Tables whose change log can't
        /// be queried, or that give an empty description, are left out.
        /// </summary>
        public static string DescribeSync(string dbPath, int syncid)
        {
            sqlite3 db;
            StringBuilder sb = new StringBuilder();
            raw.sqlite3_open(dbPath, out db);

            sqlite3_stmt selector = null;
            int rc = raw.sqlite3_prepare_v2(db, "SELECT name from sqlite_master WHERE type = 'table' and name NOT LIKE '%$%'and name NOT LIKE 'zumero_%'and name NOT LIKE 'sqlite_%' ORDER BY name;", out selector);
            CheckReturnCode(db, rc);
            while ((rc = raw.sqlite3_step(selector)) == raw.SQLITE_ROW)
            {
                string description = "";
                string table = raw.sqlite3_column_text(selector, 0).utf8_to_string();
                try
                {
                    // The change-log table name is the sync prefix joined to the table name and
                    // quoted as one identifier.
                    string syncTable = QuoteIdentifier("zumero_sync_" + table);
                    sqlite3_stmt stmt = null;
                    // If the first logged action for syncid is r, the whole table was replaced;
                    // otherwise u, d and i rows are counted as updates, deletes and adds. A syncid
                    // with no logged rows falls to the ELSE branch and reports zeros.
                    int src = raw.sqlite3_prepare_v2(db, @"SELECT 
  CASE (SELECT action FROM " + syncTable + @" WHERE syncid = " + syncid.ToString() + @" LIMIT 1) 
  WHEN 'r' THEN
'All rows in the table were replaced'
  ELSE
    'Sync updated ' || (SELECT count(*) FROM " + syncTable + @" WHERE syncid = " + syncid.ToString() + @" AND action = 'u') || ' row(s)' || x'0a'
    || 'Sync deleted ' || (SELECT count(*) FROM " + syncTable + @" WHERE syncid = " + syncid.ToString() + @" AND action = 'd') || ' row(s)' || x'0a'
    || 'Sync added ' || (SELECT count(*) FROM " + syncTable + @" WHERE syncid = " + syncid.ToString() + @" AND action = 'i') || ' row(s)' || x'0a'
END", out stmt);
                    // Prepare fails when the table has no change-log table, so that table is
                    // skipped.
                    if (src != raw.SQLITE_OK) continue;
                    while ((src = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                    {
                        description = raw.sqlite3_column_text(stmt, 0).utf8_to_string();
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
                if (description != "") sb.AppendLine(table + " -- " + description);
            }
            return sb.ToString();
        }
    }
}
