namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "FINGERPRINT_VERIFY_MESSAGE": commands to the fingerprint sensor while a user is
    /// verified, and its identification results.
    /// </summary>
    public class FPVerifyMessage
    {
        public FingerPrintStatus fingerPrintStatus { get; set; }
        /// <summary>
        /// Identification result: 0 when a template matched, otherwise a negative sensor code.
        /// </summary>
        public int result { get; set; }
        /// <summary>
        /// ID (tblFPSensor_Users.ID) of the matched template.
        /// </summary>
        public string sensorId { get; set; }
        public int FPMatchScore { get; set; }
    }
}
