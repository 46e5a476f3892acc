/*
 * Requests camera permission, awaitable with a bool result, and push notification permission.
 */
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public interface IRequestPermission
    {
        Task<bool> GetCameraPermission();
        void GetPushNotificationPermission();
    }
}
