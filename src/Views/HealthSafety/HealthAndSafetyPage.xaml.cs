/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.HealthSafety
{
    public partial class HealthAndSafetyPage : ContentPage
    {
        public HealthAndSafetyPage()
        {
            InitializeComponent();
        }
    }
}
