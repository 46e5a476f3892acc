/*
 * A zone's id and name with its WBS rows; WBSList has no initializer and may be null, and
 * IsCurrent starts false.
 */
using Syrovex.Database.Tables;
using System.Collections.Generic;

namespace Syrovex.Models
{
    public class ZonesModel
    {
        public int zone_id { get; set; }
        public string zone_name { get; set; }

        public List<LocationWBSTable> WBSList { get; set; }

        public bool IsCurrent { get; set; } = false;
    }
}
