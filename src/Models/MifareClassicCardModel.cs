/*
 * Holds a card PIN string.
 */
namespace Syrovex.Models
{
    public class MifareClassicCardModel
    {
        public string Pin { get; set; }
    }
}
