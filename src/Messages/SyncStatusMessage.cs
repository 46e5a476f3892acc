namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "BackgroundSync" when a sync run changes state.
    /// </summary>
    public class SyncStatusMessage
    {
        public SyncResultStatus syncStatus { get; set; }
    }
}
