/*
 * A location group that is itself the visible list of its zone rows. All rows live in childs, and
 * toggling Expanded either copies them into this collection or clears it, so a grouped list shows
 * or hides them through the collection's change events. Icons and the text color are computed from
 * Expanded and the wrapped Location. ResetChildSelection clears every row's selection, whether the
 * row is shown or not.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syrovex.Models
{
    public class ExpendableParentModel :
        ObservableCollection<ExpendableChildModel>
    {
        public ExpendableParentModel(LocationApiResultModel location, bool expanded = false)
        {
            Location = location;
            _expanded = expanded;

            // Null Zones is treated as no zones and gives an empty group; childs already exists
            // here because field initializers run before the constructor body.
            foreach (ZonesModel zone in location.Zones ?? new List<ZonesModel>())
            {
                childs.Add(new ExpendableChildModel(zone));
            }

            if (expanded)
            {
                foreach (ExpendableChildModel item in childs)
                    Add(item);
            }
        }

        /// <summary>
        /// Leaves Location null, so it must be assigned before Name, HasChild, StateIcon or
        /// LocationTextColor are read.
        /// </summary>
        public ExpendableParentModel()
        { }

        public void ResetChildSelection()
        {
            foreach (ExpendableChildModel item in childs)
                item.IsSelected = false;
        }

        ObservableCollection<ExpendableChildModel> childs =
            new ObservableCollection<ExpendableChildModel>();
        private bool _expanded;

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                // This guard keeps a repeated set from adding the rows twice.
                if (_expanded != value)
                {
                    _expanded = value;
                    // StateIcon and SelectIcon depend on Expanded, so they are announced along
                    // with it.
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Expanded"));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("StateIcon"));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("SelectIcon"));

                    if (_expanded)
                    {
                        foreach (ExpendableChildModel item in childs)
                            Add(item);
                    }
                    else
                    {
                        // Clear only empties the visible list; childs and their selection state
                        // survive a collapse.
                        Clear();
                    }
                }
            }
        }

        public string StateIcon
        {
            get
            {
                // Example: Zones null or empty gives "" whatever Expanded is, while two zones with
                // Expanded false give down_arrow.png.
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
                return "";
            }
        }

        public string SelectIcon
        {
            get
            {
                // This follows Expanded, not the selection state of any child.
                if (Expanded)
                {
                    return "check_green.png";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool HasChild
        {
            get
            {
                // Reads Location.Zones rather than childs, so later changes to that list show up
                // here but not in the rows built by the constructor.
                if (Location.Zones != null && Location.Zones.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Color LocationTextColor
        {
            get
            {
                Color grayText = (Color)Application.Current.Resources["GrayColor"];
                Color successGreen = (Color)Application.Current.Resources["GreenBackgroundColor"];
                return Location.IsCurrent ? successGreen : grayText;
            }
        }

        public string Name
        {
            get => Location.location_name;
        }

        public LocationApiResultModel Location { get; set; }
    }
}
