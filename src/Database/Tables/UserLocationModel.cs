using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A user's acknowledgements and induction at one site; dates are stored as strings.
    /// </summary>
    [Table("tblUserLocations")]
    public class UserLocationModel
    {
        public string ds_ack_date { get; set; }
        public string inducted_date { get; set; }
        public string jobsafety_ack_date { get; set; }
        /// <summary>
        /// Online induction state; null when never set.
        /// </summary>
        public int? oli_inducted { get; set; }
    }
}
