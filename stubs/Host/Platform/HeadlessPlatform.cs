// Part of the host's headless Xamarin.Forms platform (stands in for the Android head's activity): starts the app,
// answers and prints alerts, prints each page shown, and lets a caller drive the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syrovex.Host.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syrovex.Host
{
    public static class HeadlessPlatform
    {
        static Page shown;
        static List<Page> shownChain = new List<Page>();

        public static HostDispatcher Dispatcher { get; private set; }

        /// <summary>The app data folder (Preferences, properties, database, logs).</summary>
        public static string DataDir => Xamarin.Essentials.FileSystem.AppDataDirectory;

        /// <summary>Names of the pages shown, in order; the last is on screen.</summary>
        public static ConcurrentQueue<string> Screens { get; } = new ConcurrentQueue<string>();
        public static string Screen => Screens.LastOrDefault();
        public static Page CurrentPage => shown;

        /// <summary>Each alert shown: "title | message | buttons -> answer".</summary>
        public static ConcurrentQueue<string> Alerts { get; } = new ConcurrentQueue<string>();

        /// <summary>Answers for the next two-button alerts (true = accept); with none queued, accept is chosen.</summary>
        public static ConcurrentQueue<bool> AlertAnswers { get; } = new ConcurrentQueue<bool>();

        /// <summary>Exceptions no caller on the UI thread caught.</summary>
        public static ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        /// <summary>Set when the app quits.</summary>
        public static ManualResetEventSlim Quit { get; } = new ManualResetEventSlim();

        /// <summary>Sets up the platform (once per process) with the given app data folder (null: the default one).</summary>
        public static void Init(string dataDir)
        {
            if (dataDir != null) Xamarin.Essentials.FileSystem.AppDataDirectory = dataDir;
            if (Dispatcher != null) return;
            Dispatcher = new HostDispatcher();
            Dispatcher.AfterEach += ShowScreen;
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            MessagingCenter.Subscribe<Page, AlertArguments>(Dispatcher, Page.AlertSignalName,
                (page, a) =>
                {
                    var answer = Alert(a.Title, a.Message, a.Accept, a.Cancel);
                    Dispatcher.Post(() => a.SetResult(answer));
                });
        }

        /// <summary>
        /// Starts the app as the Android head does: the platform, the server settings in Application.Properties
        /// (when serverUrl is given), new App(initializer), OnStart. Returns once the start has run on the UI thread.
        /// </summary>
        public static App Start(string dataDir, string serverUrl)
        {
            Init(dataDir);
            return Run(() =>
            {
                if (serverUrl != null)
                {
                    var store = new PropertiesStore();
                    var properties = store.Load();
                    properties["ServerUrl"] = serverUrl;
                    properties["StorageConnectionString"] =
                        "DefaultEndpointsProtocol=http;AccountName=syrovex;AccountKey=c3lyb3ZleC1maWxlcw==;FileEndpoint=" + serverUrl.TrimEnd('/') + "/files/syrovex";
                    store.Save(properties);
                }
                var app = new App(new HostPlatformInitializer());
                Application.SetCurrentApplication(app);
                app.SendStart();
                return app;
            });
        }

        public static T Run<T>(Func<T> func) => Dispatcher.Run(func);
        public static void Run(Action action) => Dispatcher.Run(action);

        /// <summary>See HostDispatcher.WaitIdle; 30 s when no timeout is given.</summary>
        public static bool WaitIdle(TimeSpan? timeout = null) => Dispatcher.WaitIdle(timeout ?? TimeSpan.FromSeconds(30));

        /// <summary>Checks the condition on the UI thread until it holds; false when the timeout passes first.</summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Shows an alert: prints and records it and returns the answer (true = accept).</summary>
        public static bool Alert(string title, string message, string accept, string cancel)
        {
            var answer = !string.IsNullOrEmpty(accept) && (string.IsNullOrEmpty(cancel) || !AlertAnswers.TryDequeue(out var a) || a);
            var line = $"{title} | {message} | [{accept}] [{cancel}] -> {(answer ? accept : cancel)}";
            Alerts.Enqueue(line);
            Print("alert " + line);
            return answer;
        }

        public static void Print(string line) => Console.WriteLine("[host] " + line);

        internal static void Error(Exception e)
        {
            Errors.Enqueue(e);
            Print("error " + e);
        }

        internal static void QuitApplication()
        {
            Print("quit");
            Quit.Set();
        }

        /// <summary>
        /// Finds the page on screen (top modal page, else MainPage, down through navigation, tabbed and
        /// flyout pages); when it changed, sends Disappearing/Appearing as a platform would and prints it.
        /// Then marks these pages rendered, which shows the alerts waiting for them.
        /// </summary>
        static void ShowScreen()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return;
            var chain = new List<Page> { main.Navigation.ModalStack.LastOrDefault() ?? main };
            for (var p = chain[0]; (p = (p as IPageContainer<Page>)?.CurrentPage ?? (p as FlyoutPage)?.Detail) != null;) chain.Add(p);
            var page = chain[chain.Count - 1];
            if (page != shown)
            {
                // Pages that leave the screen disappear, the tabbed page under a pushed page among them.
                shownChain.Where(p => !chain.Contains(p)).Reverse().ToList().ForEach(p => p.SendDisappearing());
                shownChain = chain;
                shown = page;
                Screens.Enqueue(page.GetType().Name);
                Print($"screen {page.GetType().Name} ({page.BindingContext?.GetType().Name})");
                chain.ForEach(p => p.SendAppearing());
                // The GPS reports its fix once the page that waits for it listens, as the Android head's did.
                if (page is Syrovex.Views.FirstSyncPage) Services.HostPlatformInitializer.Gps.SendLocationUpdate();
            }
            chain.ForEach(p => p.IsPlatformEnabled = true);
        }
    }
}
