/*
 * Code-behind for a content view whose layout comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.ProjectSignInOut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectSignInOutCommonView : ContentView
    {
        public ProjectSignInOutCommonView()
        {
            // Builds the controls declared in the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
