/*
 * The constructor only builds this page's XAML layout, with no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment
{
    public partial class FingerprintCapturePage : ContentPage
    {
        public FingerprintCapturePage()
        {
            InitializeComponent();
        }
    }
}
