/*
 * Wraps one ZonesModel as a selectable row under a location group. Selection drives a check icon,
 * and the zone's IsCurrent flag picks a green or gray text color from the app's resources.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace Syrovex.Models
{
    public class ExpendableChildModel : BindableBase
    {
        private bool _isSelected = false;

        public ExpendableChildModel(ZonesModel zone)
        {
            Zone = zone;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
                // SelectIcon is derived from IsSelected, so it must be announced here for bound
                // icons to update.
                RaisePropertyChanged("SelectIcon");
            }
        }

        public string SelectIcon
        {
            get
            {
                if (IsSelected)
                {
                    return "check_green.png";
                }
                else
                {
                    return "";
                }
            }
        }

        public Color ZoneTextColor
        {
            get
            {
                // Both keys must exist in Application.Current.Resources; the colors are looked up
                // again on every read.
                Color grayText = (Color)Application.Current.Resources["GrayColor"];
                Color successGreen = (Color)Application.Current.Resources["GreenBackgroundColor"];
                return Zone.IsCurrent ? successGreen : grayText;
            }
        }

        public string ZoneName
        {
            get => Zone.zone_name;
        }

        public int TypeID
        {
            get => Zone.zone_id;
        }

        public ZonesModel Zone { get; }
    }
}
