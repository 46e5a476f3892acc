using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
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
            if (HeadlessPlatform.Dispatcher != null) ResetAppStatics();
            App.DatabasePath = null;
            HeadlessPlatform.Start(Path.Combine(Folder, "device"), ServerUrl);
        }

        /// <summary>
        /// As a new process would, this session's app starts without the last one's static state: its singletons
        /// (database manager and connections, repositories of settings, sign-in and enrolment), flags and counters are
        /// dropped and its timers stopped. The last database is left open, not closed under work still running on it.
        /// </summary>
        static void ResetAppStatics()
        {
            foreach (var type in typeof(App).Assembly.GetTypes())
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var t = f.FieldType;
                    if (f.IsInitOnly || f.IsLiteral || type.ContainsGenericParameters) continue;
                    if (t == typeof(CancellationTokenSource)) ((CancellationTokenSource)f.GetValue(null))?.Cancel();
                    if (t == typeof(IDisposable)) ((IDisposable)f.GetValue(null))?.Dispose();
                    if (t == type || t.IsPrimitive || t.IsEnum || t == typeof(IDisposable) || t.Namespace == "SQLite")
                        f.SetValue(null, t.IsValueType ? Activator.CreateInstance(t) : null);
                }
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

    /// <summary>Drives the page shown the way a tap would: its view model (reached by reflection, several are internal to
    /// the app), the MainPage tabs and the PIN pad.</summary>
    public static class Drive
    {
        // The seed's 16x16 PNG: Alice's face template, shown to the camera.
        public static readonly byte[] Face = Convert.FromHexString("89504e470d0a1a0a0000000d4948445200000010000000100802000000909168360000004b4944415478da633871e7034988018dff6cdf0234844f03a66a4c3d0c0455a3e961204635b21e0634d51a722278b8583410b464b86840d6334d43030d61095672228e9ca4414ee2230601008c3f57572fa449580000000049454e44ae426082");

        /// <summary>The view model of the page shown.</summary>
        public static object Vm() => HeadlessPlatform.Run(() =>
        {
            var page = HeadlessPlatform.CurrentPage;
            return (page is Xamarin.Forms.TabbedPage tabs ? tabs.CurrentPage : page).BindingContext;
        });

        public static object Get(string property)
        {
            var vm = Vm();
            return HeadlessPlatform.Run(() => vm.GetType().GetProperty(property).GetValue(vm));
        }

        public static void Set(string property, object value)
        {
            var vm = Vm();
            HeadlessPlatform.Run(() => vm.GetType().GetProperty(property).SetValue(vm, value));
            HeadlessPlatform.WaitIdle();
        }

        public static void Exec(string command, object parameter = null)
        {
            var cmd = (ICommand)Get(command);
            HeadlessPlatform.Run(() => cmd.Execute(parameter));
            HeadlessPlatform.WaitIdle();
        }

        /// <summary>Waits for the item of the list (or of a group in it) that shows this text.</summary>
        public static object Item(string list, string text)
        {
            bool Shows(object item) => item.GetType().GetProperties()
                .Any(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && (string)p.GetValue(item) == text);
            object item = null;
            Until(() => (item = ((IEnumerable)Get(list) ?? new object[0]).Cast<object>()
                .SelectMany(x => x is IEnumerable group ? group.Cast<object>().Prepend(x) : new[] { x })
                .FirstOrDefault(Shows)) != null, $"{text} in {list}");
            return item;
        }

        /// <summary>Waits for the item of the list that shows this text, and taps it.</summary>
        public static void Tap(string list, string text, string command = "ItemTappedCommand") => Exec(command, Item(list, text));

        public static void Pin(string pin)
        {
            foreach (char digit in pin) Exec("NumberButtonCommand", digit.ToString());
            Exec("NextButtonCommand");
        }

        /// <summary>Taps the MainPage tab showing TPage.</summary>
        public static void Tab<TPage>(AppSession session) where TPage : Xamarin.Forms.Page
        {
            HeadlessPlatform.Run(() =>
            {
                var tabs = (Xamarin.Forms.TabbedPage)((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).RootPage;
                tabs.CurrentPage = tabs.Children.OfType<TPage>().First();
            });
            session.WaitForScreen(typeof(TPage).Name);
        }

        /// <summary>Taps the MainPage tab showing TPage and returns its view model.</summary>
        public static TVm Tab<TPage, TVm>(AppSession session) where TPage : Xamarin.Forms.Page where TVm : class
        {
            Tab<TPage>(session);
            return session.ViewModel<TVm>();
        }

        public static void Until(Func<bool> condition, string what) =>
            Assert.True(HeadlessPlatform.WaitFor(condition, TimeSpan.FromSeconds(60)), $"timed out: {what}, on {HeadlessPlatform.Screen}; alerts: {string.Join(" / ", HeadlessPlatform.Alerts)}");
    }
}
