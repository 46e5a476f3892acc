// Stand-in for the Zumero sync server: the tbl* tables form the dbfile. Each row carries z_rv, the server's row
// version; deletions are kept in srv_deleted. A sync applies the device's changed rows, then answers every row
// (and deletion) newer than the version the device last saw, or whole tables when it has none.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace Syrovex.Server;

public class SyncRequest
{
    public string dbfile { get; set; }
    public string scheme { get; set; }
    public string user { get; set; }
    public string password { get; set; }
    public string epoch { get; set; }
    public long version { get; set; }
    public List<SyncChange> changes { get; set; }
}

/// <summary>One changed device row: its key values, and its column values (null when the row was deleted).</summary>
public class SyncChange
{
    public string table { get; set; }
    public List<JsonElement> pk { get; set; }
    public Dictionary<string, JsonElement> row { get; set; }
}

public static class SyncService
{
    const int AuthenticationFailed = 712;

    record Table(string Name, string Create, List<string> Columns, HashSet<string> Blobs, List<string> Keys);

    static List<Table> Tables(SqliteConnection db) =>
        Db.Rows(db, "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name LIKE 'tbl%' ORDER BY name").Select(t =>
        {
            var info = Db.Rows(db, "SELECT name, upper(type) AS type, pk FROM pragma_table_info(@p0) ORDER BY cid", t["name"]);
            return new Table((string)t["name"], (string)t["sql"], info.Select(c => (string)c["name"]).ToList(),
                info.Where(c => ((string)c["type"]).Contains("BLOB")).Select(c => (string)c["name"]).ToHashSet(),
                info.Where(c => (long)c["pk"] > 0).OrderBy(c => (long)c["pk"]).Select(c => (string)c["name"]).ToList());
        }).ToList();

    static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>Every write to a synced table takes the next version; a delete leaves its key in srv_deleted.</summary>
    public static void AddVersionTriggers(SqliteConnection db)
    {
        foreach (var t in Tables(db))
        {
            string bump = "UPDATE srv_version SET version = version + 1; ";
            string stamp = $"UPDATE {Q(t.Name)} SET z_rv = (SELECT version FROM srv_version) WHERE rowid = NEW.rowid; ";
            string oldKey = "json_array(" + string.Join(", ", t.Keys.Select(k => "OLD." + Q(k))) + ")";
            Db.Exec(db, $"CREATE TRIGGER IF NOT EXISTS {Q("zv_i_" + t.Name)} AFTER INSERT ON {Q(t.Name)} BEGIN {bump}{stamp}END");
            Db.Exec(db, $"CREATE TRIGGER IF NOT EXISTS {Q("zv_u_" + t.Name)} AFTER UPDATE ON {Q(t.Name)} WHEN NEW.z_rv IS OLD.z_rv BEGIN {bump}{stamp}END");
            Db.Exec(db, $"CREATE TRIGGER IF NOT EXISTS {Q("zv_d_" + t.Name)} AFTER DELETE ON {Q(t.Name)} BEGIN {bump}INSERT INTO srv_deleted VALUES ('{t.Name.Replace("'", "''")}', {oldKey}, (SELECT version FROM srv_version)); END");
        }
    }

    public static IResult Sync(ServerData data, SyncRequest r)
    {
        using var db = data.Open();
        // The scheme names the table of logins ({"scheme_type":"table","table":"users"} -> srv_users).
        var scheme = JsonNode.Parse(r.scheme ?? "{}");
        string loginTable = "srv_" + (string)scheme?["table"];
        if ((string)scheme?["scheme_type"] != "table" || Db.Scalar(db, "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @p0", loginTable) == null)
            return Results.Json(new { error = 400, message = "Unknown authentication scheme" }, statusCode: 400);
        var login = Db.Rows(db, $"SELECT device_id, dbfile FROM {Q(loginTable)} WHERE user_name = @p0 AND password = @p1", r.user, r.password).FirstOrDefault();
        if (login == null) return Results.Json(new { error = AuthenticationFailed, message = "Authentication failed" }, statusCode: 401);
        if ((string)login["dbfile"] != r.dbfile) return Results.Json(new { error = 404, message = "No such dbfile: " + r.dbfile }, statusCode: 404);
        long device = (long)login["device_id"];

        using var tx = db.BeginTransaction(deferred: false);
        var tables = Tables(db).ToDictionary(t => t.Name);
        foreach (var change in r.changes ?? new List<SyncChange>())
        {
            if (!tables.TryGetValue(change.table ?? "", out var t) || change.pk == null || change.pk.Count != t.Keys.Count) continue;
            var key = change.pk.Select(v => Value(v, false)).ToArray();
            // A device may change only its own device row.
            if (t.Name == "tblDevices" && Convert.ToInt64(key[0]) != device) continue;
            string where = string.Join(" AND ", t.Keys.Select((k, i) => $"{Q(k)} = @p{i}"));
            if (change.row == null)
            {
                Db.Exec(db, $"DELETE FROM {Q(t.Name)} WHERE {where}", key);
                continue;
            }
            var cols = change.row.Keys.Where(c => t.Columns.Contains(c) && c != "z_rv").ToList();
            var sets = cols.Where(c => !t.Keys.Contains(c)).Select(c => $"{Q(c)} = excluded.{Q(c)}").ToList();
            Db.Exec(db, $"INSERT INTO {Q(t.Name)} ({string.Join(", ", cols.Select(Q))}) VALUES ({string.Join(", ", cols.Select((c, i) => "@p" + i))}) "
                + $"ON CONFLICT ({string.Join(", ", t.Keys.Select(Q))}) DO " + (sets.Count == 0 ? "NOTHING" : "UPDATE SET " + string.Join(", ", sets)),
                cols.Select(c => Value(change.row[c], t.Blobs.Contains(c))).ToArray());
        }

        var state = Db.Rows(db, "SELECT epoch, version FROM srv_version")[0];
        long since = r.epoch == (string)state["epoch"] ? r.version : 0;
        var answer = new
        {
            epoch = state["epoch"],
            version = state["version"],
            tables = tables.Values.Select(t => new
            {
                name = t.Name, create = t.Create, columns = t.Columns, pk = t.Keys, full = since == 0,
                rows = Db.Rows(db, $"SELECT * FROM {Q(t.Name)} WHERE (@p0 = 0 OR z_rv > @p0)" + (t.Name == "tblDevices" ? " AND device_id = @p1" : ""), since, device)
                    .Select(row => row.Values.ToArray()).ToList(),
                deleted = since == 0 ? new List<JsonNode>() : Db.Rows(db, "SELECT pk FROM srv_deleted WHERE table_name = @p0 AND z_rv > @p1 ORDER BY z_rv", t.Name, since)
                    .Select(d => JsonNode.Parse((string)d["pk"])).ToList()
            }).ToList()
        };
        tx.Commit();
        // Sent with its length, so the client can report download progress.
        return Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(answer), "application/json");
    }

    static object Value(JsonElement v, bool blob) => v.ValueKind switch
    {
        JsonValueKind.Number => v.TryGetInt64(out long l) ? l : v.GetDouble(),
        JsonValueKind.String => blob ? Convert.FromBase64String(v.GetString()) : v.GetString(),
        JsonValueKind.True => 1L,
        JsonValueKind.False => 0L,
        _ => null
    };
}
