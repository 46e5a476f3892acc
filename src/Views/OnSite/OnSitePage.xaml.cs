/*
 * Switches the on-site page's content between portrait and landscape views whenever an orientation
 * is reported.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syrovex.ViewModels;
using Syrovex.Services;
using Xamarin.Essentials;
using Syrovex.Views.OnSite;

namespace Syrovex.Views.OnSite
{
    public partial class OnSitePage : BaseContentRotationPage
    {
        public OnSitePage()
        {
            InitializeComponent();
            // On phones, the XAML-defined content is replaced by the portrait view during
            // construction.
            if (Device.Idiom == TargetIdiom.Phone)
            Content = new OnSitePortraitView();
        }

        protected override void OnOrientationChanged(DisplayOrientation orientation)
        {
            // Every value other than Landscape, including Unknown, selects portrait; each change
            // builds a fresh view instance.
            if (orientation == DisplayOrientation.Landscape)
            {
                Content = new OnSiteLandscapeView();
            }
            else
            {
                Content = new OnSitePortraitView();
            }
        }
    }
}
