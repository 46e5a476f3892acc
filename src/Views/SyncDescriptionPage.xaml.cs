/*
 * Builds the sync description page and hides the navigation bar's back button.
 */
using Syrovex.Models;
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class SyncDescriptionPage : ContentPage
    {
        public SyncDescriptionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

        }
    }
}
