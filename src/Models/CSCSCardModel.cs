/*
 * Card data: front, back and holder images as raw bytes, plus text fields. CardExpired is a
 * separate flag and is not derived from the ExpiryDate string.
 */
namespace Syrovex.Models
{
    public class CSCSCardModel
    {
        public byte[] BackImage { get; set; }
        public byte[] FrontImage { get; set; }
        public string CardRegNo { get; set; }
        public string HolderFullName { get; set; }
        public byte[] HolderPicture { get; set; }
        public bool CardExpired { get; set; }
        public string CardType { get; set; }
        public string CardColor { get; set; }
        public string Bottom { get; set; }
        public string ExpiryDate { get; set; }
        public string Initial { get; set; }
        public string Surname { get; set; }
        public string Mobile { get; set; }
    }
    
}
