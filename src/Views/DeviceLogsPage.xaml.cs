/*
 * Builds the device logs page from its declared layout and sets up nothing else.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class DeviceLogsPage : ContentPage
    {
        public DeviceLogsPage()
        {
            InitializeComponent();
        }
    }
}
