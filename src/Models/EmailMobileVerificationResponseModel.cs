/*
 * Verification reply with a success flag plus error and message strings.
 */
namespace Syrovex.Models
{
    public class EmailMobileVerificationResponseModel
    {
        public bool isSuccess { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
