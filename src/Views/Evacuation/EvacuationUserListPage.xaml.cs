/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.Evacuation
{
    public partial class EvacuationUserListPage : ContentPage
    {
        public EvacuationUserListPage()
        {
            InitializeComponent();
        }
    }
}
