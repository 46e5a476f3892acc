/*
 * Camera capture stages plus an error state; DetectingImage is 0, the default.
 */
namespace Syrovex.Messages
{
    public enum CameraStatus
    {
        DetectingImage,
        PreparingImage,
        ProcessingImage,
        ImageError,
        VerifyingImage
    }
}
