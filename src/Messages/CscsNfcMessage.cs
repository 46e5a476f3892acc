using Syrovex.Models;

namespace Syrovex.Messages
{
    /// <summary>
    /// Sent as "CscsMessage" by the CSCS card reader, and to it with a request.
    /// </summary>
    public class CscsNfcMessage
    {
        public CscsNfcMessageStatus CscsNfcMessageStatus { get; set; }
        /// <summary>
        /// The card read; set with GET_IMAGE.
        /// </summary>
        public CSCSCardModel cardModel { get; set; }
        /// <summary>
        /// Progress text; set with ON_PROGRESS_UPDATE.
        /// </summary>
        public string OnProgressUpdate { get; set; }
    }
}
