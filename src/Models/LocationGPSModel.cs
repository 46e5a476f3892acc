/*
 * GPS latitude, longitude and perimeter, all as decimals.
 */
namespace Syrovex.Models
{
    public class LocationGpsModel
    {
        public decimal gps_latitude { get; set; }
        public decimal gps_longitude { get; set; }
        public decimal gps_perimeter { get; set; }
    }
}
