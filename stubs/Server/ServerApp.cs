// Stand-in for the app's back end: the REST web services RestService calls, the verification API, the Zumero
// sync server (SyncService.cs) and the Azure Files calls of AzureUploadFiles (FileShares.cs), over one SQLite file.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Syrovex.Server;

public static class ServerApp
{
    /// <summary>Starts the server on url (port 0 picks a free one; app.Urls holds the bound address) with its
    /// database and uploads in dataDir. The database is built from schema.sql and seed.sql when missing.</summary>
    public static async Task<WebApplication> StartAsync(string url, string dataDir)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var data = new ServerData(dataDir);
        Map(app, data);
        bool portKnown = new Uri(url).Port != 0;
        if (portKnown) data.Init(url.TrimEnd('/'));
        await app.StartAsync();
        if (!portKnown) data.Init(app.Urls.First().TrimEnd('/'));
        return app;
    }

    static void Map(WebApplication app, ServerData data)
    {
        var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            data.IsAppCaller(ctx.HttpContext.Request) ? await next(ctx) : Results.Unauthorized());

        api.MapPost("/GetSyncAuth", (SyncStatusBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.Unique_device_id, b.IsEncrypted);
            if (device == null) return Results.Ok(new { success = false, result = "Device is not registered" });
            data.SaveStatus(db, device.Value, b);
            return Results.Ok(new { success = true, result = data.SyncParams(db, device.Value) });
        });

        api.MapPut("/UpdateDeviceSyncLog", (SyncStatusBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.Unique_device_id, b.IsEncrypted);
            if (device == null) return Results.NotFound();
            data.SaveStatus(db, device.Value, b);
            Db.Exec(db, "INSERT INTO srv_sync_log (device_id, sync_status, sync_desc, cell, wifi, battery_percent, latitude, longitude, log_date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                device, b.Sync_status, b.Sync_desc, b.Cell, b.Wifi, b.Battery_percent, b.Latitude, b.Longitude, Db.Now());
            return Results.Ok(new { success = true, result = "Sync log saved" });
        });

        api.MapPost("/ResetDeviceRemoteCmd", (SyncStatusBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.Unique_device_id, b.IsEncrypted);
            if (device == null) return Results.Ok(new { success = false, result = "" });
            data.SaveStatus(db, device.Value, b);
            Db.Exec(db, "UPDATE srv_device_status SET remote_cmd = 0 WHERE device_id = @p0", device);
            return Results.Ok(new { success = true, result = "Remote command reset" });
        });

        api.MapPost("/RegisterDevice_v2", (RegisterDeviceBody b) =>
        {
            using var db = data.Open();
            string uniqueId = b.IsEncrypted ? data.Decrypt(b.Unique_device_id) : b.Unique_device_id;
            if (string.IsNullOrEmpty(uniqueId)) return Results.BadRequest();
            if (string.IsNullOrEmpty(b.Pre_registration_code))
            {
                Db.Exec(db, "INSERT INTO srv_registration_requests (device_unique_id, full_name, company_name, mobile_number, serial_id, device_model, device_model_info, request_date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    uniqueId, b.Full_name, b.Company_name, b.Mobile_number, b.Serial_id, b.Device_id, b.Device_model_info, Db.Now());
                return Results.Ok(new { success = true, result = "Registration request received" });
            }
            // A code is issued for one device slot; once redeemed it only answers the device that redeemed it.
            string code = (data.Decrypt(b.Pre_registration_code) ?? "").ToLowerInvariant();
            var device = Db.Scalar(db, "SELECT c.device_id FROM srv_preregistration_codes c WHERE c.code = @p0 AND (c.redeemed_date IS NULL OR EXISTS (SELECT 1 FROM tblDevices d WHERE d.device_id = c.device_id AND d.device_unique_id = @p1))", code, uniqueId);
            if (device == null) return Results.Ok(new { success = false, result = "Invalid registration code" });
            using var tx = db.BeginTransaction();
            Db.Exec(db, "UPDATE tblDevices SET device_unique_id = NULL WHERE device_unique_id = @p0 AND device_id <> @p1", uniqueId, device);
            Db.Exec(db, "UPDATE tblDevices SET device_unique_id = @p0, is_active = 1 WHERE device_id = @p1", uniqueId, device);
            Db.Exec(db, "UPDATE srv_preregistration_codes SET redeemed_date = ifnull(redeemed_date, @p1) WHERE code = @p0", code, Db.Now());
            string result = data.SyncParams(db, Convert.ToInt64(device));
            tx.Commit();
            return Results.Ok(new { success = true, result });
        });

        api.MapPost("/api/getLocationsByUniqueId_V2", (ProjectsBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.device_unique_id, b.is_encrypted);
            if (device == null) return Results.NotFound();
            var d = Db.Rows(db, "SELECT client_id, location_id, zone_id, device_unique_id FROM tblDevices WHERE device_id = @p0", device)[0];
            var list = Db.Rows(db, "SELECT location_id, location_name FROM tblLocations WHERE client_id = @p0 AND is_active = 1 ORDER BY location_name", d["client_id"])
                .Select(l => new
                {
                    location_id = l["location_id"], location_name = l["location_name"], device_unique_id = d["device_unique_id"],
                    IsCurrent = Equals(l["location_id"], d["location_id"]),
                    Zones = Db.Rows(db, "SELECT zone_id, zone_name FROM tblLocationZones WHERE location_id = @p0 AND is_active = 1 ORDER BY zone_name", l["location_id"])
                        .Select(z => new
                        {
                            zone_id = z["zone_id"], zone_name = z["zone_name"],
                            IsCurrent = Equals(l["location_id"], d["location_id"]) && Equals(z["zone_id"], d["zone_id"]),
                            WBSList = Db.Rows(db, "SELECT wbs_id, location_id, is_active = 1 AS is_active, wbs_code, wbs_name, wbs_type_id, zone_id FROM tblLocationWBS WHERE zone_id = @p0 ORDER BY wbs_name", z["zone_id"])
                                .Select(w => { w["is_active"] = Equals(w["is_active"], 1L); return w; }).ToList()
                        }).ToList()
                }).ToList();
            return Results.Ok(list);
        });

        api.MapPut("/api/UpdateDeviceInfoByUniqueId", (LocationZoneBody b) =>
        {
            using var db = data.Open();
            int moved = Db.Exec(db, "UPDATE tblDevices SET location_id = @p0, zone_id = @p1 WHERE device_unique_id = @p2 AND @p0 IN (SELECT location_id FROM tblLocations l WHERE l.client_id = tblDevices.client_id) AND (@p1 = 0 OR @p1 IN (SELECT zone_id FROM tblLocationZones WHERE location_id = @p0))",
                b.location_id, b.zone_id, b.device_unique_id);
            return moved > 0 ? Results.Ok(new { success = true, result = "Device moved" }) : Results.BadRequest(new { success = false, result = "Unknown device, project or zone" });
        });

        api.MapPost("/api/sendDPSCopyToMail", (ProjectsBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.device_unique_id, b.is_encrypted);
            if (device == null) return Results.NotFound();
            if (!IsEmail(b.email)) return Results.Ok(new { success = false, result = "Invalid email address" });
            Db.Exec(db, "INSERT INTO srv_mail_requests (device_id, email, subject, body, request_date) SELECT @p0, @p1, 'Data protection statement - ' || c.client_name, c.ds_text, @p2 FROM tblDevices d JOIN tblClients c ON c.client_id = d.client_id WHERE d.device_id = @p0",
                device, b.email, Db.Now());
            return Results.Ok(new { success = true, result = "Email queued" });
        });

        api.MapPost("/api/UsersLastLogins", (LastLoginsBody b) =>
        {
            using var db = data.Open();
            var device = data.DeviceOf(db, b.unique_device_id, true);
            if (device == null) return Results.NotFound();
            var stats = Db.Rows(db, "SELECT t.user_id, max(t.login_date) AS last_login_date FROM tblTimeLogs t JOIN tblUsers u ON u.user_id = t.user_id WHERE u.client_id = (SELECT client_id FROM tblDevices WHERE device_id = @p0) GROUP BY t.user_id ORDER BY t.user_id", device);
            return Results.Ok(new { Count = stats.Count, UserStats = stats });
        });

        // The verification API: a separate service in production, reached through tblDevices.ws_api and keyed by
        // ws_subscription_key. It checks the number or address and records the message it would send.
        app.MapPost("/api/user/verifymobile", (HttpRequest req, MobileBody b) =>
        {
            using var db = data.Open();
            if (!data.IsVerificationKey(db, req)) return Results.Unauthorized();
            string number = Regex.Replace(b.mobile_number ?? "", @"[\s()-]", "");
            string error = !Regex.IsMatch(number, @"^\+?[0-9]{7,15}$") ? "Invalid mobile number"
                : Db.Scalar(db, "SELECT 1 FROM tblAddressCountries WHERE country_code_alpha2 = upper(@p0) AND is_active = 1", b.country_code ?? "") == null ? "Invalid country code"
                : null;
            return data.Verification(db, "mobile", b.user_guid, b.client_id, (b.country_code ?? "").ToUpperInvariant() + " " + number, b.first_name, error);
        });
        app.MapPost("/api/user/verifyemail", (HttpRequest req, EmailBody b) =>
        {
            using var db = data.Open();
            if (!data.IsVerificationKey(db, req)) return Results.Unauthorized();
            return data.Verification(db, "email", b.user_guid, b.client_id, b.email, b.first_name, IsEmail(b.email) ? null : "Invalid email address");
        });

        app.MapPost("/zumero", (SyncRequest r) => SyncService.Sync(data, r));
        app.MapMethods("/files/{account}/{**path}", new[] { "GET", "HEAD", "PUT" },
            (HttpContext ctx, string account, string path) => FileShares.Handle(data, ctx, account, path));
    }

    static bool IsEmail(string s) => s != null && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
}

/// <summary>The server's database and shared settings.</summary>
public class ServerData
{
    public readonly string DataDir;
    readonly string connectionString;
    public string BaseUrl { get; private set; }
    string apiUser, apiPassword, deviceKey;

    public ServerData(string dataDir)
    {
        DataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(DataDir);
        connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(DataDir, "server.db") }.ToString();
    }

    public SqliteConnection Open()
    {
        var db = new SqliteConnection(connectionString);
        db.Open();
        return db;
    }

    public void Init(string baseUrl)
    {
        BaseUrl = baseUrl;
        string dbFile = Path.Combine(DataDir, "server.db");
        bool fresh = !File.Exists(dbFile);
        using (var db = Open())
        {
            if (fresh)
            {
                try
                {
                    using var tx = db.BeginTransaction();
                    Db.Exec(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                    using (var seed = db.CreateCommand())
                    {
                        seed.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
                        seed.Parameters.AddWithValue("@server_url", baseUrl);
                        seed.ExecuteNonQuery();
                    }
                    tx.Commit();
                }
                catch
                {
                    db.Close();
                    SqliteConnection.ClearAllPools();
                    File.Delete(dbFile);
                    throw;
                }
            }
            Db.Exec(db, "PRAGMA journal_mode = WAL");
            SyncService.AddVersionTriggers(db);
            string Setting(string name) => (string)Db.Scalar(db, "SELECT value FROM srv_settings WHERE name = @p0", name);
            apiUser = Setting("api_user");
            apiPassword = Setting("api_password");
            deviceKey = Setting("device_key");
        }
    }

    /// <summary>The app sends "Basic base64(user:password)" with the device's user name and password.</summary>
    public bool IsAppCaller(HttpRequest req)
    {
        string header = req.Headers.Authorization.ToString();
        return header.StartsWith("Basic ") && header.Substring(6).Trim() == Convert.ToBase64String(Encoding.UTF8.GetBytes(apiUser + ":" + apiPassword));
    }

    public bool IsVerificationKey(SqliteConnection db, HttpRequest req)
    {
        string key = req.Headers["Ocp-Apim-Subscription-Key"].ToString();
        return key != "" && Db.Scalar(db, "SELECT 1 FROM tblDevices WHERE ws_subscription_key = @p0", key) != null;
    }

    /// <summary>The device row for a unique id sent encrypted (the app's usual form) or plain.</summary>
    public long? DeviceOf(SqliteConnection db, string uniqueId, bool encrypted)
    {
        string id = encrypted ? Decrypt(uniqueId) : uniqueId;
        var device = string.IsNullOrEmpty(id) ? null : Db.Scalar(db, "SELECT device_id FROM tblDevices WHERE device_unique_id = @p0", id);
        return device == null ? null : Convert.ToInt64(device);
    }

    public void SaveStatus(SqliteConnection db, long device, SyncStatusBody b) =>
        Db.Exec(db, "INSERT INTO srv_device_status (device_id, cell, wifi, battery_percent, latitude, longitude, last_seen) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) ON CONFLICT (device_id) DO UPDATE SET cell = excluded.cell, wifi = excluded.wifi, battery_percent = excluded.battery_percent, latitude = excluded.latitude, longitude = excluded.longitude, last_seen = excluded.last_seen",
            device, b.Cell, b.Wifi, b.Battery_percent, b.Latitude, b.Longitude, Db.Now());

    /// <summary>The device's Zumero login as the encrypted SyncParamsResponse JSON. The login's user name is the
    /// device's unique id (the app checks this after its first sync); a device without a login gets one.</summary>
    public string SyncParams(SqliteConnection db, long device)
    {
        var uniqueId = Db.Scalar(db, "SELECT device_unique_id FROM tblDevices WHERE device_id = @p0", device);
        Db.Exec(db, "DELETE FROM srv_users WHERE user_name = @p0 AND device_id <> @p1", uniqueId, device);
        if (Db.Exec(db, "UPDATE srv_users SET user_name = @p0 WHERE device_id = @p1", uniqueId, device) == 0)
            Db.Exec(db, "INSERT INTO srv_users SELECT @p0, @p1, 'syrovex-client-' || client_id, device_id FROM tblDevices WHERE device_id = @p2",
                uniqueId, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(), device);
        var login = Db.Rows(db, "SELECT u.user_name, u.password, u.dbfile, d.is_active, ifnull(s.remote_cmd, 0) AS remote_cmd FROM srv_users u JOIN tblDevices d ON d.device_id = u.device_id LEFT JOIN srv_device_status s ON s.device_id = u.device_id WHERE u.device_id = @p0", device)[0];
        var json = System.Text.Json.JsonSerializer.Serialize(new
        {
            sync_ws = BaseUrl + "/zumero", sync_un = login["user_name"], sync_pw = login["password"],
            is_active = Convert.ToString(login["is_active"]), sync_dbfile = login["dbfile"], remote_cmd = Convert.ToInt32(login["remote_cmd"])
        });
        return Encrypt(json);
    }

    public IResult Verification(SqliteConnection db, string kind, string userGuid, string clientId, string address, string firstName, string error)
    {
        if (error != null) return Results.BadRequest(new { isSuccess = false, error, message = (string)null });
        Db.Exec(db, "INSERT INTO srv_verifications (kind, user_guid, client_id, address, first_name, request_date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
            kind, userGuid, clientId, address, firstName, Db.Now());
        return Results.Ok(new { isSuccess = true, error = (string)null, message = "Verification " + (kind == "email" ? "email" : "SMS") + " sent to " + address.Trim() });
    }

    // The app's AESCrypt format: AES-256-CBC, PKCS7, key and IV are the UTF-8 key bytes zero-padded to 32 and 16.
    public string Encrypt(string text)
    {
        using var aes = Aes();
        byte[] plain = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
    }

    public string Decrypt(string base64)
    {
        try
        {
            using var aes = Aes();
            byte[] data = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
        catch (Exception) { return null; }
    }

    Aes Aes()
    {
        var aes = System.Security.Cryptography.Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        byte[] key = Encoding.UTF8.GetBytes(deviceKey);
        aes.Key = Padded(key, 32);
        aes.IV = Padded(key, 16);
        return aes;
    }

    static byte[] Padded(byte[] b, int n) { var r = new byte[n]; Array.Copy(b, r, Math.Min(b.Length, n)); return r; }
}

/// <summary>Small helpers over Microsoft.Data.Sqlite; values go in as @p0, @p1, ...</summary>
public static class Db
{
    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    static SqliteCommand Command(SqliteConnection db, string sql, object[] args)
    {
        var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        return cmd;
    }

    public static int Exec(SqliteConnection db, string sql, params object[] args)
    {
        using var cmd = Command(db, sql, args);
        return cmd.ExecuteNonQuery();
    }

    public static object Scalar(SqliteConnection db, string sql, params object[] args)
    {
        using var cmd = Command(db, sql, args);
        var value = cmd.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    public static List<Dictionary<string, object>> Rows(SqliteConnection db, string sql, params object[] args)
    {
        using var cmd = Command(db, sql, args);
        using var reader = cmd.ExecuteReader();
        var rows = new List<Dictionary<string, object>>();
        while (reader.Read())
        {
            var row = new Dictionary<string, object>();
            for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    }
}

// Request bodies, named as the app's models send them.
public class SyncStatusBody
{
    public string Unique_device_id { get; set; }
    public int Sync_status { get; set; }
    public string Sync_desc { get; set; }
    public string Cell { get; set; }
    public string Wifi { get; set; }
    public int Battery_percent { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public bool IsEncrypted { get; set; }
    public int device_id { get; set; }
    public string force_sync { get; set; }
}

public class RegisterDeviceBody
{
    public string Unique_device_id { get; set; }
    public string Pre_registration_code { get; set; }
    public string Full_name { get; set; }
    public string Company_name { get; set; }
    public string Mobile_number { get; set; }
    public string Serial_id { get; set; }
    public string Device_id { get; set; }
    public string Device_model_info { get; set; }
    public bool IsEncrypted { get; set; }
}

public class ProjectsBody
{
    public bool is_encrypted { get; set; }
    public string device_unique_id { get; set; }
    public string email { get; set; }
}

public class LocationZoneBody
{
    public int location_id { get; set; }
    public int zone_id { get; set; }
    public string device_unique_id { get; set; }
}

public class LastLoginsBody
{
    public string unique_device_id { get; set; }
}

public class MobileBody
{
    public string user_guid { get; set; }
    public string client_id { get; set; }
    public string mobile_number { get; set; }
    public string first_name { get; set; }
    public string country_code { get; set; }
}

public class EmailBody
{
    public string user_guid { get; set; }
    public string client_id { get; set; }
    public string email { get; set; }
    public string first_name { get; set; }
}
