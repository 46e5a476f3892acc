/*
 * Lays out an operative row for phones: the photo, then every detail in one column.
 */
using Syrovex.Converters;

namespace Syrovex.CustomCells
{
    /// <summary>
    /// The details of MoreDataViewCell in one column, for phones.
    /// </summary>
    public class MoreDataPhoneViewCell : OperativeViewCell
    {
        public MoreDataPhoneViewCell()
        {
            // A single Stack gives one star column; the expired qualifications label shows only
            // when its flag binds true.
            View = Row(Stack(Text("FullName"), Text("CompanyName"), Text("Pin"),
                Text("login_date", new DateTimeFormateConverter()), Text("zone_name"),
                Text("over_time_message"),
                Text("ExpiredQualificationsCountText", isVisiblePath: "IsExpiredQualificationsCountVisible")));
        }
    }
}
