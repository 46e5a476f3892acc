/*
 * The constructor only builds this page's XAML layout, with no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.WorkBreakStructure
{
    public partial class WorkBreakStructurePage : ContentPage
    {
        public WorkBreakStructurePage()
        {
            InitializeComponent();
        }
    }
}
