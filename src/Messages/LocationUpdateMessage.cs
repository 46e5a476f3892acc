namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "Location" with the location permission state.
    /// </summary>
    public class LocationUpdateMessage
    {
        public LocationStatus locationStatus { get; set; }
    }
}
