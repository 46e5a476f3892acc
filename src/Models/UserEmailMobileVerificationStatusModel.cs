/*
 * Verification status lookup row in tblUserVerificationStatus, with a status name and a color
 * string.
 */
using Prism.Mvvm;
using SQLite;

namespace Syrovex.Models
{
    [Table("tblUserVerificationStatus")]
    public class UserEmailMobileVerificationStatusModel
    {
        /// <summary>
        /// sqlite-net assigns this id on insert.
        /// </summary>
        [PrimaryKey, NotNull, AutoIncrement]
        public int verification_status_id { get; set; }
        public string status_name { get; set; }
        public string color { get; set; }
    }
}
