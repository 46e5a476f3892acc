/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment
{
    public partial class OperativeTypePage : ContentPage
    {
        public OperativeTypePage()
        {
            InitializeComponent();
        }
    }
}
