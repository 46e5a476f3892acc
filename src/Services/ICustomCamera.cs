/*
 * Camera control: take, retake or capture a photo, reset, and close; only CapturePhoto is
 * awaitable.
 */
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public interface ICustomCamera
    {
        void ResetCamera();
        void TakePhoto(bool isFaceDetectionOn);
        void RetakePhoto();
        Task CapturePhoto();
        void CloseCamera();
    }
}
