/*
 * Landscape registration layout, loaded from compiled XAML in the constructor; the class adds no
 * logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.RegisterDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceRegistrationLandscapeView : ContentView
    {
        public DeviceRegistrationLandscapeView()
        {
            InitializeComponent();
        }
    }
}
