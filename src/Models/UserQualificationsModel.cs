/*
 * Holds a user's qualification record. Setting qualification_enddate also fills
 * QualificationEndDateFormatted through AppDateTime in dd/MM/yyyy form, so the two stay in step
 * only when the date is written through that setter.
 */
using Syrovex.Utils;

namespace Syrovex.Models
{
    public class UserQualificationsModel
    {
        public int qualification_list_id { get; set; }


        private string _qualification_endDate;
        public string qualification_enddate
        {
            get
            {
                return _qualification_endDate;
            }
            set
            {
                _qualification_endDate = value;

                // A null or empty date leaves QualificationEndDateFormatted at its previous value
                // instead of clearing it.
                if (!string.IsNullOrEmpty(qualification_enddate))
                {
                    QualificationEndDateFormatted = AppDateTime.GetFormatedDateTimeString(qualification_enddate, "dd/MM/yyyy");
                }
            }
        }

        public string qualification_name { get; set; }
        public bool is_archived { get; set; }

        public string QualificationEndDateFormatted { get; set; }

    }
}
