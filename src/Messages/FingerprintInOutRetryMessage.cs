namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "FINGERPRINT_RETRY_MESSAGE" to retry a fingerprint sign-in or sign-out.
    /// </summary>
    public class FingerprintInOutRetryMessage
    {
    }
}
