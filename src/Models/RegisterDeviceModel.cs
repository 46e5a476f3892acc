/*
 * Device registration request: device identifiers and model info, pre-registration code, name,
 * company and mobile, plus an encryption flag.
 */
namespace Syrovex.Models
{
    public class RegisterDeviceModel
    {
        public string Unique_device_id { get; set; }
        public string Pre_registration_code { get; set; }
        public string Full_name { get; set; }
        public string Company_name { get; set; }
        public string Mobile_number { get; set; }
        public string Serial_id { get; set; }
        public string Device_id { get; set; }
        public string Device_model_info { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
