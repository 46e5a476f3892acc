/*
 * The constructor only builds this page's XAML layout, with no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment.PhotoCapture
{
    public partial class PhotoCapturePage : ContentPage
    {
        public PhotoCapturePage()
        {
            InitializeComponent();
        }
    }
}
