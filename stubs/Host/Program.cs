// The device head for this machine (stands in for the Android head's start): starts the app on the headless platform.
namespace Syrovex.Host
{
    static class Program
    {
        /// <summary>Arguments: [app data folder] [server URL]. Runs until the app quits or the process is ended.</summary>
        static void Main(string[] args)
        {
            HeadlessPlatform.Start(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
            HeadlessPlatform.Quit.Wait();
        }
    }
}
