/*
 * Selectable location row; only IsSelected raises change notifications, and the other properties
 * do not.
 */
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class LocationModel : BindableBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ClientId { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
