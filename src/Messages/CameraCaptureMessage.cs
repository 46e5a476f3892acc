namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "PhotoClicked" by the camera as a capture goes through its stages.
    /// </summary>
    public class CameraCaptureMessage
    {
        public CameraStatus CameraMessageStatus { get; set; }
    }
}
