/*
 * Builds the change-project page from its layout and hides the navigation bar's back button.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class ChangeProjectPage : ContentPage
    {
        public ChangeProjectPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

        }
    }
}
