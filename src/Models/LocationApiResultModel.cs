/*
 * Location with its zones. IsCurrent defaults to false, and Zones may be null, which
 * ExpendableParentModel treats as no zones.
 */
using System.Collections.Generic;
namespace Syrovex.Models
{
    public class LocationApiResultModel
    {
        public bool IsCurrent { get; set; } = false;
        public string device_unique_id { get; set; }
        public int location_id { get; set; }
        public string location_name { get; set; }
        public List<ZonesModel> Zones { get; set; }
    }
}
