/*
 * A reusable view whose constructor only builds its XAML layout, nothing else.
 */
using Xamarin.Forms;

namespace Syrovex.Views.InOutFinish
{
    public partial class SignInOutCameraLandscapeView : ContentView
    {
        public SignInOutCameraLandscapeView()
        {
            InitializeComponent();
        }
    }
}
