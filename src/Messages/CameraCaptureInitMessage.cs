namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "InitCamera" to start the camera.
    /// </summary>
    public class CameraCaptureInitMessage
    {
    }
}
