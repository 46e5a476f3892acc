/*
 * Defines a Xamarin.Forms content view whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Syrovex.Views.OnSite
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class OnSitePortraitView : ContentView
    {
        public OnSitePortraitView()
        {
            // Loads the paired XAML's elements; any named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
