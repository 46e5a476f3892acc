/*
 * Device facts such as IDs, signals, credentials and database size, along with orientation control
 * and image resizing.
 */
namespace Syrovex.Services
{
    public interface IDeviceInfoService
    {
        string DeviceUniqueId { get; }
        string CellPhoneSignal { get; }
        int WifiSignal { get; }
        int DatabaseSize { get; }
        void AllowRotation(bool rotate);
        string IMEINumber { get; }
        string UserName { get; }
        string Password { get; }
        string EncryptionKey { get; }
        void SetDeviceUniqueIdInCrashlytics(string uniqueId);
        byte[] ResizeImage(byte[] imageData);
        void LockOrientation(int rotation);
        /// <summary>
        /// ResizeImg takes explicit maximum bounds and a quality, while ResizeImage takes only the
        /// bytes.
        /// </summary>
        byte[] ResizeImg(byte[] image, float maxWidth, float maxHeight, int quality);
    }
}
