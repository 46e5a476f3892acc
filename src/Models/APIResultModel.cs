/*
 * Result payload with a string result and a success flag.
 */
namespace Syrovex.Models
{
    public class ApiResultModel
    {
        public string result { get; set; }
        public bool success { get; set; }
    }
}
