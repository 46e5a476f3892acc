/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.VerifyCscs
{
    public partial class CscsVerifyPage : ContentPage
    {
        public CscsVerifyPage()
        {
            InitializeComponent();
        }
    }
}
