/*
 * Sensor ID string linked to a user id.
 */
namespace Syrovex.Models
{
    public class SensorData
    {
        public string ID { get; set; }
        public int user_id { get; set; }
    }

}
