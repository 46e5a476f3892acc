namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "FINGERPRINT_VERIFY_BACK_MESSAGE" when fingerprint verification is left.
    /// </summary>
    public class FPVerifyBackMessage
    {
    }
}
