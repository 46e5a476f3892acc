using Syrovex.Models;

namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "MifareMessage" by the Mifare Classic card reader.
    /// </summary>
    public class MifareClassicNfcMessage
    {
        public MifareClassicNfcMessageStatus MifareNfcMessageStatus { get; set; }
        /// <summary>
        /// The card read; set with ON_VALID_CARD.
        /// </summary>
        public MifareClassicCardModel CardModel { get; set; }
    }
}
