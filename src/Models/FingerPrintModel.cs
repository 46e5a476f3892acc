/*
 * Fingerprint sensor sync status: a message, a date held as a string, and counts of added and
 * removed entries.
 */
namespace Syrovex.Models
{
    public class FingerPrintModel
    {
        public string FingerPrintSensorSyncMessage { get; set; }
        public string FingerPrintSensorUsefulSyncDate { get; set; }
        public int FingerPrintSensorAdded { get; set; }
        public int FingerPrintSensorRemoved { get; set; }
    }
}
