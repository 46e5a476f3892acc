/*
 * Id/name pair for selectable lists; IsSelected notifies bindings through SetProperty, while id
 * and name do not.
 */
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class NameIdModel : BindableBase
    {
        public int id { get; set; }
        public string name { get; set; }
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set => SetProperty(ref _isSelected, value);
        }
    }
}
