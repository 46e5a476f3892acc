/*
 * Message kinds from an NFC card read: data, image and card number results, start, progress,
 * finish, error and turned-off notices.
 */
namespace Syrovex.Messages
{
    public enum CscsNfcMessageStatus
    {
        GET_DATA,
        GET_IMAGE,
        GET_CARD_NUM,
        ON_START_READING,
        ON_ERROR_OCCURED,
        ON_FINISH_READING,
        ON_PROGRESS_UPDATE,
        CSCS_TURNED_OFF
        
    }
}
