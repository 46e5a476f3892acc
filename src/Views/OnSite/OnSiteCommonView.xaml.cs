/*
 * A reusable view whose constructor only builds its XAML layout.
 */
using Xamarin.Forms;

namespace Syrovex.Views.OnSite
{
    public partial class OnSiteCommonView : ContentView
    {
        public OnSiteCommonView()
        {
            InitializeComponent();
        }
    }
}
