/*
 * Wraps one LocationWBSTable row for display, exposing its name and id plus a selectable state. A
 * bound view reads SelectColor, which switches between the app's SelectionColor and TextColor
 * resources as IsSelected changes.
 */
using Syrovex.Database.Tables;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Syrovex.Models
{
    public class WBSChildModel : BindableBase
    {
        public WBSChildModel(LocationWBSTable wbs)
        {
            WBSTable = wbs;
        }

        public LocationWBSTable WBSTable { get; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
                // SelectColor is computed from IsSelected, so it needs its own notification or
                // bindings keep the old colour.
                RaisePropertyChanged(nameof(SelectColor));
            }
        }

        public Color SelectColor
        {
            get
            {
                if (IsSelected) return (Color)Application.Current.Resources["SelectionColor"];

                return (Color)Application.Current.Resources["TextColor"];
            }
        }

        public string WBSName { get { return WBSTable.wbs_name; } }
        public int TypeID { get { return WBSTable.wbs_id; } }
    }
}
