/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.Evacuation
{
    public partial class EvacuationTypePage : ContentPage
    {
        public EvacuationTypePage()
        {
            InitializeComponent();
        }
    }
}
