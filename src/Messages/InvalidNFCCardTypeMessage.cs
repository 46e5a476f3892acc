namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "INVALID_NFC_CARD_TYPE_MESSAGE" when a scanned card is neither CSCS nor Mifare.
    /// </summary>
    public class InvalidNFCCardTypeMessage
    {
    }
}
