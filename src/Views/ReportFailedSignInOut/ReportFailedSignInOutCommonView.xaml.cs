/*
 * Content view whose layout comes from compiled XAML loaded in the constructor; no logic here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.ReportFailedSignInOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportFailedSignInOutCommonView : ContentView
    {
        public ReportFailedSignInOutCommonView()
        {
            InitializeComponent();
        }
    }
}
