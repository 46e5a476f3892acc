using Syrovex.Converters;

namespace Syrovex.CustomCells
{
    /// <summary>
    /// An operative's photo, name and company, PIN, sign-in time and zone, and overtime and
    /// expired qualification notes, side by side for wide screens.
    /// </summary>
    public class MoreDataViewCell : OperativeViewCell
    {
        public MoreDataViewCell()
        {
            View = Row(Stack(Text("FullName"), Text("CompanyName")),
                Stack(Text("Pin"), Text("login_date", new DateTimeFormateConverter()), Text("zone_name")),
                Stack(Text("over_time_message"),
                    Text("ExpiredQualificationsCountText", isVisiblePath: "IsExpiredQualificationsCountVisible")));
        }
    }
}
