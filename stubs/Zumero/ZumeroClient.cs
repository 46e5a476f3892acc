// Stand-in for the Zumero client SDK: ZumeroClient.Sync runs a two-way sync of the device's SQLite file with the
// sync endpoint of stubs/Server (JSON over HTTP). Triggers on every synced table note the keys of rows the device
// inserts, changes (with the columns changed) or deletes in zumero_changes; a sync sends those rows (of a changed
// row only its key and changed columns) up, then applies the server's rows and
// deletions newer than the version it last saw (whole tables, created on the first sync, when it has none).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Zumero
{
    public class ZumeroException : Exception
    {
        public ZumeroException(int errorCode, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public static class ZumeroClient
    {
        /// <summary>Phases: 1 preparing, 2 uploading, 3 waiting for the answer, 4 downloading, 5 applying.</summary>
        public delegate void callback_progress_handler(int cancellationToken, int phase, ulong bytesSoFar, ulong bytesTotal);

        const int SqlError = 1, AuthenticationFailed = 712, Cancelled = 2504, ServerUnreachable = 503;
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        static readonly ConcurrentDictionary<int, CancellationTokenSource> running = new ConcurrentDictionary<int, CancellationTokenSource>();
        static int lastToken;

        public static void Cancel(int cancellationToken)
        {
            if (running.TryGetValue(cancellationToken, out var cts)) cts.Cancel();
        }

        public static void Sync(string dbPath, string cipherKey, string serverUrl, string dbFile, string scheme, string user, string password, callback_progress_handler progress)
        {
            int token = Interlocked.Increment(ref lastToken);
            var cts = new CancellationTokenSource();
            running[token] = cts;
            void Report(int phase, long soFar, long total) => progress?.Invoke(token, phase, (ulong)soFar, (ulong)total);
            try
            {
                using (var db = Open(dbPath, cipherKey))
                {
                    Report(1, 0, 0);
                    var state = Rows(db, "SELECT epoch, version FROM zumero_state")[0];
                    long lastChange = (long)Rows(db, "SELECT ifnull(max(rowid), 0) FROM zumero_changes")[0][0];
                    var request = new JObject
                    {
                        ["dbfile"] = dbFile, ["scheme"] = scheme, ["user"] = user, ["password"] = password,
                        ["epoch"] = new JValue(state[0]), ["version"] = new JValue(state[1]), ["changes"] = Changes(db, lastChange)
                    };
                    byte[] body = Encoding.UTF8.GetBytes(request.ToString(Formatting.None));
                    Report(2, 0, body.Length);
                    var post = new HttpRequestMessage(HttpMethod.Post, serverUrl) { Content = new UploadContent(body, () => Report(3, body.Length, body.Length)) };
                    JObject answer;
                    using (var response = http.SendAsync(post, HttpCompletionOption.ResponseHeadersRead, cts.Token).GetAwaiter().GetResult())
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                            throw new ZumeroException(AuthenticationFailed, "Authentication failed for " + user);
                        if (!response.IsSuccessStatusCode)
                            throw new ZumeroException((int)response.StatusCode, "Sync server answered " + (int)response.StatusCode + ": " + response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                        long total = response.Content.Headers.ContentLength ?? 0;
                        var received = new MemoryStream();
                        using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                        {
                            var buffer = new byte[16384];
                            int n;
                            while ((n = stream.ReadAsync(buffer, 0, buffer.Length, cts.Token).GetAwaiter().GetResult()) > 0)
                            {
                                received.Write(buffer, 0, n);
                                Report(4, received.Length, Math.Max(total, received.Length));
                            }
                        }
                        answer = JObject.Parse(Encoding.UTF8.GetString(received.ToArray()));
                    }
                    cts.Token.ThrowIfCancellationRequested();
                    Report(5, 0, 0);
                    InTransaction(db, () =>
                    {
                        db.Execute("UPDATE zumero_state SET applying = 1");
                        foreach (JObject table in answer["tables"]) Apply(db, table);
                        db.Execute("DELETE FROM zumero_changes WHERE rowid <= ?", lastChange);
                        db.Execute("UPDATE zumero_state SET dbfile = ?, epoch = ?, version = ?, applying = 0", dbFile, (string)answer["epoch"], (long)answer["version"]);
                    });
                }
            }
            catch (OperationCanceledException e) when (cts.IsCancellationRequested)
            {
                throw new ZumeroException(Cancelled, "Sync cancelled", e);
            }
            catch (Exception e) when (e is OperationCanceledException || e is HttpRequestException)
            {
                throw new ZumeroException(ServerUnreachable, "Sync server not reached: " + e.Message, e);
            }
            catch (SQLiteException e)
            {
                throw new ZumeroException(SqlError, e.Message, e);
            }
            finally
            {
                running.TryRemove(token, out _);
                cts.Dispose();
            }
        }

        /// <summary>Sets aside the device's changes made since the last sync: they are kept in zumero_quarantine and
        /// are not sent; the next sync reloads every table from the server, which undoes them in the tables.</summary>
        public static void QuarantineSinceLastSync(string dbPath, string cipherKey)
        {
            using (var db = Open(dbPath, cipherKey))
                InTransaction(db, () =>
                {
                    foreach (JObject change in Changes(db, long.MaxValue))
                        db.Execute("INSERT INTO zumero_quarantine VALUES (?, ?, ?, ?)", (string)change["table"],
                            change["pk"].ToString(Formatting.None), change["row"].ToString(Formatting.None), DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    db.Execute("DELETE FROM zumero_changes");
                    db.Execute("UPDATE zumero_state SET epoch = NULL, version = 0");
                });
        }

        static SQLiteConnection Open(string dbPath, string cipherKey)
        {
            var db = new SQLiteConnection(new SQLiteConnectionString(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true, cipherKey));
            db.BusyTimeout = TimeSpan.FromSeconds(30);
            db.Execute("CREATE TABLE IF NOT EXISTS zumero_state (dbfile TEXT, epoch TEXT, version INTEGER, applying INTEGER)");
            db.Execute("INSERT INTO zumero_state SELECT NULL, NULL, 0, 0 WHERE NOT EXISTS (SELECT 1 FROM zumero_state)");
            db.Execute("CREATE TABLE IF NOT EXISTS zumero_changes (table_name TEXT, pk TEXT, cols TEXT, PRIMARY KEY (table_name, pk))");
            db.Execute("CREATE TABLE IF NOT EXISTS zumero_quarantine (table_name TEXT, pk TEXT, row_data TEXT, quarantined_date TEXT)");
            return db;
        }

        static void InTransaction(SQLiteConnection db, Action work)
        {
            db.Execute("BEGIN IMMEDIATE");
            try
            {
                work();
                db.Execute("COMMIT");
            }
            catch
            {
                db.Execute("ROLLBACK");
                throw;
            }
        }

        /// <summary>The noted changes up to lastChange: {table, pk, row}, row null for a deleted row.</summary>
        static JArray Changes(SQLiteConnection db, long lastChange)
        {
            var changes = new JArray();
            foreach (var t in Rows(db, "SELECT DISTINCT table_name FROM zumero_changes WHERE rowid <= ?", lastChange))
            {
                string table = (string)t[0];
                var keys = Info(db, table).Where(c => c.Key > 0).OrderBy(c => c.Key).Select(c => c.Name).ToList();
                if (keys.Count == 0) continue;
                var names = new List<string>();
                var rows = Rows(db, $"SELECT z.pk, z.cols, t.* FROM zumero_changes z LEFT JOIN {Q(table)} t ON "
                    + string.Join(" AND ", keys.Select((k, i) => $"t.{Q(k)} = json_extract(z.pk, '$[{i}]')"))
                    + " WHERE z.table_name = ? AND z.rowid <= ?", names, table, lastChange);
                int firstKey = names.IndexOf(keys[0], 2);
                foreach (var r in rows)
                {
                    JObject row = null;
                    if (r[firstKey] != null)
                    {
                        row = new JObject();
                        string cols = (string)r[1] ?? "*";
                        for (int i = 2; i < names.Count; i++)
                            if (names[i] != "z_rv" && (cols == "*" || keys.Contains(names[i]) || cols.Contains("," + names[i] + ",")))
                                row[names[i]] = new JValue(r[i]);
                    }
                    changes.Add(new JObject { ["table"] = table, ["pk"] = JArray.Parse((string)r[0]), ["row"] = row });
                }
            }
            return changes;
        }

        /// <summary>Applies one table of the server's answer, creating it (and its change triggers) when new.</summary>
        static void Apply(SQLiteConnection db, JObject table)
        {
            string name = (string)table["name"];
            var keys = table["pk"].Select(k => (string)k).ToList();
            if (Rows(db, "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = ?", name).Count == 0)
            {
                db.Execute((string)table["create"]);
                string Key(string row) => "json_array(" + string.Join(", ", keys.Select(k => row + "." + Q(k))) + ")";
                string quoted = name.Replace("'", "''");
                string note = $"INSERT OR REPLACE INTO zumero_changes VALUES ('{quoted}', ";
                string when = " WHEN (SELECT applying FROM zumero_state) = 0 BEGIN ";
                // An update notes only the columns it changed ('*' is the whole row), so the server keeps what
                // others changed in the same row's other columns.
                string changed = string.Join(" || ", Info(db, name).Select(c => $"CASE WHEN NEW.{Q(c.Name)} IS NOT OLD.{Q(c.Name)} THEN '{c.Name.Replace("'", "''")},' ELSE '' END"));
                string before = $"(SELECT z.cols FROM zumero_changes z WHERE z.table_name = '{quoted}' AND z.pk = {Key("NEW")})";
                db.Execute($"CREATE TRIGGER {Q("zumero_i_" + name)} AFTER INSERT ON {Q(name)}{when}{note}{Key("NEW")}, '*'); END");
                db.Execute($"CREATE TRIGGER {Q("zumero_u_" + name)} AFTER UPDATE ON {Q(name)}{when}"
                    + $"INSERT OR REPLACE INTO zumero_changes SELECT '{quoted}', {Key("OLD")}, '*' WHERE {Key("OLD")} IS NOT {Key("NEW")}; "
                    + $"{note}{Key("NEW")}, CASE WHEN {Key("OLD")} IS NOT {Key("NEW")} OR {before} = '*' THEN '*' ELSE ifnull({before}, ',') || {changed} END); END");
                db.Execute($"CREATE TRIGGER {Q("zumero_d_" + name)} AFTER DELETE ON {Q(name)}{when}{note}{Key("OLD")}, '*'); END");
            }
            var blobs = new HashSet<string>(Info(db, name).Where(c => c.Type.ToUpperInvariant().Contains("BLOB")).Select(c => c.Name));
            string where = string.Join(" AND ", keys.Select(k => Q(k) + " = ?"));
            if ((bool)table["full"]) db.Execute($"DELETE FROM {Q(name)}");
            foreach (JArray key in table["deleted"])
                db.Execute($"DELETE FROM {Q(name)} WHERE {where}", key.Select(v => Value(v, false)).ToArray());
            var columns = table["columns"].Select(c => (string)c).ToList();
            var sets = columns.Where(c => !keys.Contains(c)).Select(c => $"{Q(c)} = excluded.{Q(c)}").ToList();
            string upsert = $"INSERT INTO {Q(name)} ({string.Join(", ", columns.Select(Q))}) VALUES ({string.Join(", ", columns.Select(c => "?"))}) "
                + $"ON CONFLICT ({string.Join(", ", keys.Select(Q))}) DO " + (sets.Count == 0 ? "NOTHING" : "UPDATE SET " + string.Join(", ", sets));
            foreach (JArray row in table["rows"])
                db.Execute(upsert, row.Select((v, i) => Value(v, blobs.Contains(columns[i]))).ToArray());
        }

        static object Value(JToken v, bool blob)
        {
            switch (v.Type)
            {
                case JTokenType.Integer: return (long)v;
                case JTokenType.Float: return (double)v;
                case JTokenType.Boolean: return (bool)v ? 1L : 0L;
                case JTokenType.String: return blob ? (object)Convert.FromBase64String((string)v) : (string)v;
                default: return null;
            }
        }

        struct Column { public string Name, Type; public long Key; }

        static List<Column> Info(SQLiteConnection db, string table) =>
            Rows(db, "SELECT name, type, pk FROM pragma_table_info(?)", table)
                .Select(r => new Column { Name = (string)r[0], Type = (string)r[1] ?? "", Key = (long)r[2] }).ToList();

        static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static List<object[]> Rows(SQLiteConnection db, string sql, params object[] args) => Rows(db, sql, null, args);

        /// <summary>Reads rows as integer, real, text, blob or null values; names gets the column names.</summary>
        static List<object[]> Rows(SQLiteConnection db, string sql, List<string> names, params object[] args)
        {
            var stmt = SQLite3.Prepare2(db.Handle, sql);
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] is string s) SQLite3.BindText(stmt, i + 1, s, -1, new IntPtr(-1));
                    else SQLite3.BindInt64(stmt, i + 1, Convert.ToInt64(args[i]));
                }
                int count = SQLite3.ColumnCount(stmt);
                for (int i = 0; names != null && i < count; i++) names.Add(SQLite3.ColumnName16(stmt, i));
                var rows = new List<object[]>();
                SQLite3.Result step;
                while ((step = SQLite3.Step(stmt)) == SQLite3.Result.Row)
                {
                    var row = new object[count];
                    for (int i = 0; i < count; i++)
                        switch (SQLite3.ColumnType(stmt, i))
                        {
                            case SQLite3.ColType.Integer: row[i] = SQLite3.ColumnInt64(stmt, i); break;
                            case SQLite3.ColType.Float: row[i] = SQLite3.ColumnDouble(stmt, i); break;
                            case SQLite3.ColType.Text: row[i] = SQLite3.ColumnString(stmt, i); break;
                            case SQLite3.ColType.Blob: row[i] = SQLite3.ColumnByteArray(stmt, i); break;
                        }
                    rows.Add(row);
                }
                if (step != SQLite3.Result.Done) throw SQLiteException.New(step, SQLite3.GetErrmsg(db.Handle));
                return rows;
            }
            finally
            {
                SQLite3.Finalize(stmt);
            }
        }

        /// <summary>The request body; it reports when the last byte has been handed to the connection.</summary>
        class UploadContent : HttpContent
        {
            readonly byte[] body;
            readonly Action sent;

            public UploadContent(byte[] body, Action sent)
            {
                this.body = body;
                this.sent = sent;
                Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                await stream.WriteAsync(body, 0, body.Length);
                sent();
            }

            protected override bool TryComputeLength(out long length)
            {
                length = body.Length;
                return true;
            }
        }
    }
}
