/*
 * Builds the change-server page from its layout and hides the navigation bar's back button.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class ChangeServerPage : ContentPage
    {
        public ChangeServerPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

        }
    }
}
