/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class FPUserVerifyPage : ContentPage
    {
        public FPUserVerifyPage()
        {
            InitializeComponent();
        }
    }
}
