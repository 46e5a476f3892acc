/*
 * Landscape layout for the on-site screen; construction only loads its compiled XAML.
 */
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syrovex.Views.OnSite;

namespace Syrovex.Views.OnSite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnSiteLandscapeView : ContentView
    {
        public OnSiteLandscapeView()
        {
            InitializeComponent();
        }
    }
}
