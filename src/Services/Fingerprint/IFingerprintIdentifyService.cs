/*
 * Starts and stops the fingerprint sensor used for identification.
 */
namespace Syrovex.Services.Fingerprint
{
    public interface IFingerprintIdentifyService
    {
        void InitSensor();
        void DeInitSensor();
    }
}
