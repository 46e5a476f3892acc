/*
 * Code-behind for a XAML content view compiled at build time; its constructor only builds the
 * markup.
 */
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Syrovex.Views.UserEnrollment.PhotoCapture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCapturePortraitView : ContentView
    {
        public PhotoCapturePortraitView()
        {
            // Creates the elements declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
