/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.CscsDualAuth
{
    public partial class CscsDualAuthPage : ContentPage
    {
        public CscsDualAuthPage()
        {
            InitializeComponent();
        }
    }
}
