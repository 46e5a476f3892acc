// Stand-in for Microsoft.AppCenter, .Analytics, .Crashes and .Distribute: records the start and writes events and errors to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Started { get; private set; }
        public static string AppSecret { get; private set; }
        public static Type[] Services { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services ?? new Type[0];
            Started = true;
            Console.WriteLine("AppCenter started: " + string.Join(", ", Services.Select(s => s.Name)));
        }

        internal static bool IsStarted(Type service) => Started && Services.Contains(service);

        internal static void Write(string kind, string name, IDictionary<string, string> properties) =>
            Console.WriteLine($"AppCenter {kind}: {name}" + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.IsStarted(typeof(Analytics)));

        /// <summary>
        /// This writes the event even before Start, or when Analytics was not passed to Start; the
        /// SDK drops the event in that case.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => AppCenter.Write("event", name, properties);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.IsStarted(typeof(Crashes)));

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => AppCenter.Write("error", exception?.ToString(), properties);
    }
}

namespace Microsoft.AppCenter.Distribute
{
    /// <summary>
    /// Empty here, unlike the SDK's class, which has in-app update members.
    /// </summary>
    public static class Distribute
    {
    }
}
