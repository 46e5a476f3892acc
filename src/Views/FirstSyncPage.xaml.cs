/*
 * Builds the first-sync page and hides both its navigation bar and its back button.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class FirstSyncPage : ContentPage
    {
        public FirstSyncPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
