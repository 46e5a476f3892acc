/*
 * Tabbed main page whose markup is compiled at build time because of the XamlCompilation
 * attribute; the constructor only builds that layout.
 */
using Syrovex.Behaviours;
using Syrovex.Utils;
using Syrovex.Views.DeviceInfo;
using Syrovex.Views.Home;
using Syrovex.Views.OnSite;
using Syrovex.Views.Setting;
using Syrovex.Views.Sync;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
