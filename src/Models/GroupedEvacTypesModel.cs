/*
 * Grouped evacuation-type section: the collection is the item list, labeled by Heading.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Syrovex.Database.Tables;

namespace Syrovex.Models
{
    public class GroupedEvacTypesModel : ObservableCollection<EvacuationTypesTable>
    {
        public string Heading { get; set; }

        public ObservableCollection<EvacuationTypesTable> EvacTypeList
        {
            // Returns this, which gives bindings a named path to the same items.
            get => this;
        }
    }
}
