/*
 * Visit type record that also carries a selection flag. Only IsSelected raises change
 * notifications, through Prism's SetProperty, so bound views update when the selection changes but
 * not when the other plain properties are reassigned.
 */
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class VisitTypesModel : BindableBase
    {
        public int visit_type_id { get; set; }
        public int client_id { get; set; }
        public bool is_active { get; set; }
        public string visit_name { get; set; }
        public bool is_default { get; set; }
        public string visit_name_colour { get; set; }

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
            }
        }
    }
}
