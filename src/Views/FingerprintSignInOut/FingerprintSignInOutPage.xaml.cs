/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.FingerprintSignInOut
{
    public partial class FingerprintSignInOutPage : ContentPage
    {
        public FingerprintSignInOutPage()
        {
            InitializeComponent();
        }
    }
}
