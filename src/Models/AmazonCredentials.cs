/*
 * Holds access and secret key strings in plain and _encrypt-named forms.
 */
namespace Syrovex.Models
{
    public class AmazonCredentials
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string accessKey_encrypt { get; set; }
        public string secretKey_encrypt { get; set; }
    }
}
