/*
 * PPE item with a mandatory flag; isPPESelected notifies bindings when it is toggled.
 */
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class PPEModel : BindableBase
    {
        public int ppe_id { get; set; }
        public string ppe_item { get; set; }
        public bool ppeMandatory { get; set; }

        private bool _isPPESelected = false;
        public bool isPPESelected
        {
            get { return _isPPESelected; }
            set
            {
                // SetProperty raises PropertyChanged only when the value actually changes.
                SetProperty(ref _isPPESelected, value);
            }
        }
    }
}
