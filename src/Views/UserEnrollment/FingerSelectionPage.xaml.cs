/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment
{
    public partial class FingerSelectionPage : ContentPage
    {
        public FingerSelectionPage()
        {
            InitializeComponent();
        }
    }
}
