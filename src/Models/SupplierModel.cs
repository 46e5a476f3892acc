/*
 * Supplier row mapped by sqlite-net to tblSuppliers; IsSelected raises change notifications
 * through BindableBase.
 */
using Prism.Mvvm;
using SQLite;

namespace Syrovex.Models
{
    [Table("tblSuppliers")]
    public class SupplierModel : BindableBase
    {
        public int supplier_id { get; set; }
        public int client_id { get; set; }
        public bool is_active { get; set; }
        public string supplier_name { get; set; }
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set => SetProperty(ref _isSelected, value);
        }
    }
}
