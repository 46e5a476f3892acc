/*
 * WBS type record with a selection flag; only IsSelected raises change notifications, through
 * Prism's SetProperty.
 */
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class WBSTypeModel : BindableBase
    {
        private bool _isSelected;

        public int Id { get; set; }
        public string Name { get; set; }
        public int ClientId { get; set; }
        public bool IsActive { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
