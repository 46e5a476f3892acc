/*
 * An expandable zone group for a grouped list. The collection itself holds the zone's WBS children
 * only while Expanded is true, and the private childs list always keeps all of them. The
 * constructor builds one WBSChildModel per entry in zone.WBSList and shows them at once if
 * expanded. Changing Expanded adds or clears the shown children and announces the icon and header
 * colour that depend on it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syrovex.Models
{
    public class WBSParentModel : ObservableCollection<WBSChildModel>, INotifyPropertyChanged
    {
        public WBSParentModel(ZonesModel zone, bool expanded = false)
        {

            Zone = zone;
            _expanded = expanded;

            // zone.WBSList must not be null here; HasChild checks for null, but this loop does
            // not.
            foreach (var wbs in zone.WBSList)
            {
                childs.Add(new WBSChildModel(wbs));
            }

            if (expanded)
            {
                foreach (var child in childs) Add(child);
            }
        }

        /// <summary>
        /// Zone stays null here and must be assigned before Name, HasChild or StateIcon are read.
        /// </summary>
        public WBSParentModel()
        {

        }

        /// <summary>
        /// Clears selection on every child, including children hidden while the group is collapsed.
        /// </summary>
        public void ResetChildSelection()
        {
            foreach (var child in childs) child.IsSelected = false;
        }

        ObservableCollection<WBSChildModel> childs = new ObservableCollection<WBSChildModel>();

        bool _expanded;
        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                // Setting the current value again does nothing, so children are never added twice.
                if (_expanded != value)
                {
                    _expanded = value;
                    // StateIcon and SelectColor are computed from Expanded, so they are announced
                    // along with it.
                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                    OnPropertyChanged(new PropertyChangedEventArgs("StateIcon"));
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectColor"));

                    if (_expanded)
                    {
                        foreach (var child in childs) Add(child);
                    }
                    else
                    {
                        // Clear empties only the shown collection; childs keeps the items and
                        // their selection for the next expand.
                        Clear();
                    }
                }
            }
        }


        public string StateIcon
        {
            get
            {
                // A zone with no WBS entries shows no arrow; otherwise the arrow points up when
                // expanded and down when collapsed.
                if (HasChild)
                {
                    if (Expanded)
                    {
                        return "up_arrow.png";
                    }
                    else
                    {
                        return "down_arrow.png";
                    }
                }
                else return "";
            }
        }

        public Color SelectColor
        {
            get
            {
                if (Expanded) return (Color)Application.Current.Resources["SelectionColor"];

                return (Color)Application.Current.Resources["TextColor2"];
            }
        }

        public bool HasChild
        {
            get
            {
                if (Zone.WBSList != null && Zone.WBSList.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string Name { get { return Zone.zone_name; } }

        public ZonesModel Zone { get; set; }
    }
}
