/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.Identification
{
    public partial class IdentificationPage : ContentPage
    {
        public IdentificationPage()
        {
            InitializeComponent();
        }
    }
}
