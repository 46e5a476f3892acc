/*
 * Code-behind for a content view whose layout is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.UserEnrollment.PhotoCapture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCaptureLandscapeView : ContentView
    {
        public PhotoCaptureLandscapeView()
        {
            // Builds the controls declared in the paired XAML; without this call the view renders
            // empty.
            InitializeComponent();
        }
    }
}
