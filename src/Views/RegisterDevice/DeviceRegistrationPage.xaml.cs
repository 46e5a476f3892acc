/*
 * Chooses which registration view fills the page. Each OnOrientationChanged call replaces the
 * content with a newly built view, so the old view's control state is dropped.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.RegisterDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceRegistrationPage : BaseContentRotationPage
    {
        public DeviceRegistrationPage()
        {
            InitializeComponent();
            // Phones start with the portrait view; other idioms keep the XAML-defined content.
            if (Device.Idiom == TargetIdiom.Phone)
                this.Content = new DeviceRegistrationPortraitView();
        }

        protected override void OnOrientationChanged(DisplayOrientation orientation)
        {
            if(orientation == DisplayOrientation.Landscape)
            {
                this.Content = new DeviceRegistrationLandscapeView();
            }
            else
            {
                this.Content = new DeviceRegistrationPortraitView();
            }
        }
    }
}
