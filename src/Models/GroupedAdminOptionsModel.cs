/*
 * Grouped list section: a heading plus the NameIdModel items the collection holds.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace Syrovex.Models
{
    public class GroupedAdminOptionsModel : ObservableCollection<NameIdModel>
    {
        public string Heading { get; set; }

        public ObservableCollection<NameIdModel> AdminOptionList
        {
            // Returns the collection itself, so items added to the group appear here.
            get => this;
        }
    }
}
