// Stand-in for the Azure Files REST calls WindowsAzure.Storage makes for AzureUploadFiles: share properties,
// create directory, create file, put range (and set properties). Files land in <data>/files/<share>/<path>.
using System.Security.Cryptography;

namespace Syrovex.Server;

public static class FileShares
{
    public static async Task<IResult> Handle(ServerData data, HttpContext ctx, string account, string path)
    {
        var req = ctx.Request;
        var headers = ctx.Response.Headers;
        headers["x-ms-request-id"] = Guid.NewGuid().ToString();
        headers["x-ms-version"] = req.Headers["x-ms-version"].ToString();
        // Only the header's prefix is checked. Azure Files also verifies the SharedKey signature
        // that follows the colon.
        if (!req.Headers.Authorization.ToString().StartsWith("SharedKey " + account + ":")) return Error(ctx, 403, "AuthenticationFailed");

        string[] parts = (path ?? "").Split('/', 2);
        using (var db = data.Open())
            if (Db.Scalar(db, "SELECT 1 FROM srv_file_shares WHERE share_name = @p0", parts[0]) == null) return Error(ctx, 404, "ShareNotFound");
        string local = Path.Combine(data.DataDir, "files", parts[0], parts.Length > 1 ? parts[1] : "");
        string restype = req.Query["restype"], comp = req.Query["comp"];
        bool read = req.Method is "GET" or "HEAD";

        if (restype == "share" && read) return Done(ctx, 200, Directory.CreateDirectory(local));
        if (restype == "directory")
        {
            if (read) return Directory.Exists(local) ? Done(ctx, 200, new DirectoryInfo(local)) : Error(ctx, 404, "ResourceNotFound");
            if (Directory.Exists(local)) return Error(ctx, 409, "ResourceAlreadyExists");
            // Directory.CreateDirectory also creates missing parent folders. Azure Files refuses a
            // directory whose parent does not exist, with ParentNotFound.
            return Done(ctx, 201, Directory.CreateDirectory(local));
        }
        if (req.Method != "PUT") return Error(ctx, 400, "UnsupportedHttpVerb");
        if (comp == "range")
        {
            if (!File.Exists(local)) return Error(ctx, 404, "ResourceNotFound");
            long start = long.Parse(req.Headers["x-ms-range"].ToString().Replace("bytes=", "").Split('-')[0]);
            var body = new MemoryStream();
            await req.Body.CopyToAsync(body);
            using (var file = new FileStream(local, FileMode.Open, FileAccess.Write))
            {
                file.Position = start;
                // A clear request carries an empty body, so this writes no bytes. Azure Files
                // zeroes the whole range named in x-ms-range.
                if (req.Headers["x-ms-write"] == "clear") file.Write(new byte[body.Length]);
                else body.WriteTo(file);
            }
            headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(body.ToArray()));
            return Done(ctx, 201, new FileInfo(local));
        }
        if (comp == "properties") return File.Exists(local) ? Done(ctx, 200, new FileInfo(local)) : Error(ctx, 404, "ResourceNotFound");
        if (!Directory.Exists(Path.GetDirectoryName(local))) return Error(ctx, 404, "ParentNotFound");
        // Create file: an empty file of the announced length, filled by the ranges that follow.
        using (var file = new FileStream(local, FileMode.Create)) file.SetLength(long.Parse(req.Headers["x-ms-content-length"].ToString()));
        return Done(ctx, 201, new FileInfo(local));
    }

    static IResult Done(HttpContext ctx, int status, FileSystemInfo item)
    {
        ctx.Response.Headers.ETag = "\"0x" + item.LastWriteTimeUtc.Ticks.ToString("X") + "\"";
        ctx.Response.Headers.LastModified = item.LastWriteTimeUtc.ToString("R");
        return Results.StatusCode(status);
    }

    static IResult Error(HttpContext ctx, int status, string code)
    {
        ctx.Response.Headers["x-ms-error-code"] = code;
        return ctx.Request.Method == "HEAD" ? Results.StatusCode(status)
            : Results.Content($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{code}</Message></Error>", "application/xml", statusCode: status);
    }
}
