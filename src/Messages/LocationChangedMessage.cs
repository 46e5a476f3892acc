namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "LOCATION_CHANGED_MESSAGE" when the device location changes.
    /// </summary>
    public class LocationChangedMessage
    {
    }
}
