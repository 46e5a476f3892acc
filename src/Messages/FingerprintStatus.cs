/*
 * Sensor events and access states; Restricted is 5 here but 1 in LocationStatus, so map between
 * the two by name, not by cast.
 */
namespace Syrovex.Messages
{
    public enum FingerPrintStatus
    {
        IdentifyUserId,
        SensorMessage,
        onINIT,
        onDeINIT,
        onDeINITSensorOnly,
        Restricted,
        AuthorizedWhenInUse,
    	Denied,
	    NotDetermined,
        Unknown,
        Unavailable  
    }
}
