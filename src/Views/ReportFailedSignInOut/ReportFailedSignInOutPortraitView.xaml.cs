/*
 * Portrait layout for the failed sign-in/out report, loaded from compiled XAML; it holds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.ReportFailedSignInOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportFailedSignInOutPortraitView : ContentView
    {
        public ReportFailedSignInOutPortraitView()
        {
            InitializeComponent();
        }
    }
}
