// Stand-in for the app's back end: starts it on 127.0.0.1.
// Usage: Syrovex.Server [port or http://127.0.0.1:PORT] [data folder]
var url = args.Length > 0 ? args[0] : "5123";
if (int.TryParse(url, out var port)) url = "http://127.0.0.1:" + port;
var dataDir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "syrovex-server");
var app = await Syrovex.Server.ServerApp.StartAsync(url, dataDir);
Console.WriteLine("Syrovex server listening on " + app.Urls.First() + ", data in " + Path.GetFullPath(dataDir));
await app.WaitForShutdownAsync();
