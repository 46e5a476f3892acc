/*
 * Name/value pair for a device property, filled through the constructor.
 */
namespace Syrovex.Models
{
    public class DeviceInfoModel
    {
        public string DName { get; set; }
        public string DValue { get; set; }

        public DeviceInfoModel(string name,string value)
        {
            DName = name;
            DValue = value;
        }
    }
}
