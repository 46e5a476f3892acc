/*
 * Time-log row extended with operative first and last name, supplier name, and user and supplier
 * GUIDs.
 */
using Syrovex.Database.Tables;

namespace Syrovex.Models
{
    public class TimeLogsResetModel : TimeLogsModel
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string supplier_name { get; set; }
        public string user_guid { get; set; }
        public string supplier_guid { get; set; }
    }
}
