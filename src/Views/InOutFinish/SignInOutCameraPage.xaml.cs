/*
 * Swaps the page's content between portrait and landscape camera views; phones start in portrait,
 * and each orientation change replaces the content with a newly built view.
 */
using System;
using Syrovex.Views.InOutFinish;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Syrovex.Views.InOutFinish
{
    public partial class SignInOutCameraPage : BaseContentRotationPage
    {
        public SignInOutCameraPage()
        {
            InitializeComponent();

            // On other idioms, the XAML content stays until the first orientation change.
            if (Device.Idiom == TargetIdiom.Phone)
                this.Content = new SignInOutCameraPortraitView();

        }

        protected override void OnOrientationChanged(DisplayOrientation orientation)
        {
            Console.WriteLine("SignInOutCamera page OnOrientationChanged");

            // Any value other than Landscape, including Unknown, gets the portrait view.
            if (orientation == DisplayOrientation.Landscape)
            {
                this.Content = new SignInOutCameraLandscapeView();
            }
            else
            {
                Console.WriteLine("SignInOutCamera page PortraitView");

                this.Content = new SignInOutCameraPortraitView();
            }
        }
    }
}
