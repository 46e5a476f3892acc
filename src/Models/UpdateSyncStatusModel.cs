/*
 * Plain data holder with settable properties: sync status code and text, cell and Wifi strings,
 * battery percent, coordinates, an encryption flag, a device id and a force_sync string.
 */
namespace Syrovex.Models
{
    public class UpdateSyncStatusModel
    {
        public string Unique_device_id { get; set; }
        public int Sync_status { get; set; }
        public string Sync_desc { get; set; }
        public string Cell { get; set; }
        public string Wifi { get; set; }
        public int Battery_percent { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsEncrypted { get; set; }
        public int device_id { get; set; }
        public string force_sync { get; set; }
    }
}
