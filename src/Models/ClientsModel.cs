/*
 * Client text with decimal total credit and credit used.
 */
namespace Syrovex.Models
{
    public class ClientsModel
    {
        public string ds_text { get; set; }
        public decimal total_credit { get; set; }
        public decimal credit_usage { get; set; }
    }
}
