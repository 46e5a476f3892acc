namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "AppLifeCycleMessage" when the app goes to the background or foreground.
    /// </summary>
    public class AppLifeCycleMessage
    {
        public AppLifeCycleState AppLifeCycleState { get; set; }
    }
}
