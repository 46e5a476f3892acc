/*
 * Builds the error message page and hides its navigation back button; its appearing and
 * disappearing overrides only hand off to the base page.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class ErrorMessagePage : ContentPage
    {
        public ErrorMessagePage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
