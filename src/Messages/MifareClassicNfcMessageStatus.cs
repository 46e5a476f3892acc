/*
 * Outcomes of a card scan: one valid-card result or one of five failure kinds.
 */
namespace Syrovex.Messages
{
    public enum MifareClassicNfcMessageStatus
    {
        ON_VALID_CARD,
        ON_INVALID_PIN,
        ON_INVALID_MANUFACTURER,
        ON_CARD_READER_IO_ERROR,
        ON_CARD_MOVED_TO_QUICKLY,
        ON_UNSUCCESSFUL_SCAN
    }
}
