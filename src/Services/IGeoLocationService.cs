/*
 * Checks whether location is on, and gives latitude and longitude as doubles.
 */
namespace Syrovex.Services
{
    public interface IGeoLocationService
    {
        bool IsLocationOn();
        double GetLatitude();
        double GetLongitude();
    }
}
