using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Syrovex.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrovex.Tests
{
    /// <summary>
    /// One run of the app as the README starts it: stubs/Server in-process on a free loopback port with a fresh
    /// data folder, then the app on the host's headless platform pointed at it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public WebApplication Server { get; }
        public string ServerUrl { get; }
        public string Folder { get; }
        public string ServerDb => Path.Combine(Folder, "server", "server.db");

        public AppSession(string serverUrl = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "syrovex-test-" + Guid.NewGuid().ToString("N"));
            Server = Syrovex.Server.ServerApp.StartAsync("http://127.0.0.1:0", Path.Combine(Folder, "server")).GetAwaiter().GetResult();
            ServerUrl = serverUrl ?? Server.Urls.First().TrimEnd('/') + "/";
            while (HeadlessPlatform.Alerts.TryDequeue(out _)) { }
            while (HeadlessPlatform.AlertAnswers.TryDequeue(out _)) { }
            while (HeadlessPlatform.Screens.TryDequeue(out _)) { }
            // The app's database layer is static: this session's app opens its own database, as a new process would.
            if (HeadlessPlatform.Dispatcher != null) Syrovex.Database.DatabaseManager.GetInstance().ClearInstanceForIOS();
            App.DatabasePath = null;
            HeadlessPlatform.Start(Path.Combine(Folder, "device"), ServerUrl);
        }

        /// <summary>Waits until the named page is shown; fails the test with what was shown instead.</summary>
        public void WaitForScreen(string page, int seconds = 60)
        {
            Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.Screen?.StartsWith(page + " ") == true ||
                                                       HeadlessPlatform.Screen == page, TimeSpan.FromSeconds(seconds)),
                $"expected {page}, shown: {string.Join(", ", HeadlessPlatform.Screens)}; alerts: {string.Join(" / ", HeadlessPlatform.Alerts)}");
            HeadlessPlatform.WaitIdle();
        }

        /// <summary>Starts the app and waits for the first sync to bring it to MainPage (its Home tab).</summary>
        public static AppSession Synced()
        {
            var session = new AppSession();
            session.WaitForScreen("HomePage", 120);
            return session;
        }

        /// <summary>The view model of the page shown now.</summary>
        public T ViewModel<T>() where T : class => HeadlessPlatform.Run(() =>
        {
            var page = HeadlessPlatform.CurrentPage;
            if (page is Xamarin.Forms.TabbedPage tabs) page = tabs.CurrentPage;
            return page?.BindingContext as T;
        });

        public object ServerScalar(string sql, params object[] args)
        {
            using var db = new SqliteConnection("Data Source=" + ServerDb);
            db.Open();
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd.ExecuteScalar();
        }

        public void Dispose()
        {
            // As the process ending would: the page shown lets go of its messages (cards, fingers).
            HeadlessPlatform.Run(() =>
            {
                if (HeadlessPlatform.CurrentPage != null) Prism.Common.PageUtilities.OnNavigatedFrom(HeadlessPlatform.CurrentPage, new Prism.Navigation.NavigationParameters());
                Xamarin.Forms.Application.Current?.SendSleep();
            });
            HeadlessPlatform.WaitIdle(TimeSpan.FromSeconds(5));
            Server.StopAsync().GetAwaiter().GetResult();
            Thread.Sleep(100);
        }
    }
}
