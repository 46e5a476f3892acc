/*
 * Chooses which report view fills the page. Each OnOrientationChanged call builds a new view
 * instance, so anything entered in the previous view's controls is not carried over.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.ReportFailedSignInOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportFailedSignInOutPage : BaseContentRotationPage
    {
        public ReportFailedSignInOutPage()
        {
            InitializeComponent();
            // Phones start with the portrait view; other idioms keep the XAML-defined content.
            if (Device.Idiom == TargetIdiom.Phone)
                this.Content = new ReportFailedSignInOutPortraitView();
        }

        protected override void OnOrientationChanged(DisplayOrientation orientation)
        {
            // Only Landscape picks the landscape view; Portrait and Unknown fall through to the
            // portrait view.
            if (orientation == DisplayOrientation.Landscape)
            {
                this.Content = new ReportFailedSignInOutLandscapeView();
            }
            else
            {
                this.Content = new ReportFailedSignInOutPortraitView();
            }
        }
    }
}
