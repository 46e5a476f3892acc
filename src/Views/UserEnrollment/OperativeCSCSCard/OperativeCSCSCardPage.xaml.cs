/*
 * Page whose body follows the device: phones start in portrait, and OnOrientationChanged replaces
 * Content with a newly built landscape or portrait view.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment.OperativeCSCSCard
{
    public partial class OperativeCSCSCardPage : BaseContentRotationPage
    {
        public OperativeCSCSCardPage()
        {
            InitializeComponent();

            // Other idioms keep the XAML-defined content until the first orientation change.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Content = new OperativeCSCSCardPortraitView();
            }
        }

        protected override void OnOrientationChanged(Xamarin.Essentials.DisplayOrientation orientation)
        {
            // Any orientation other than Landscape, Unknown included, falls through to the
            // portrait view.
            if (orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
            {
                Content = new OperativeCSCSCardLandscapeView();
            }
            else
            {
                Content = new OperativeCSCSCardPortraitView();
            }
        }
    }
}
