/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.EditOperativeDetails
{
    public partial class OptionsToEditPage : ContentPage
    {
        public OptionsToEditPage()
        {
            InitializeComponent();
        }
    }
}
