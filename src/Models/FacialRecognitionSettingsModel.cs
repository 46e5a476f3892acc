/*
 * Facial recognition settings: the threshold as an integer percentage, plus GPS and threshold
 * bypass flags.
 */
namespace Syrovex.Models
{
    public class FacialRecognitionSettingsModel
    {
        public int facial_recognition_threshold_percentage { get; set; }
        public bool is_bypass_gps_facial_recognition { get; set; }
        public bool is_bypass_facial_recognition_threshold { get; set; }
    }
}
