/*
 * Landscape layout for the failed sign-in/out report, loaded from compiled XAML; the class adds no
 * logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.ReportFailedSignInOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportFailedSignInOutLandscapeView : ContentView
    {
        public ReportFailedSignInOutLandscapeView()
        {
            InitializeComponent();
        }
    }
}
