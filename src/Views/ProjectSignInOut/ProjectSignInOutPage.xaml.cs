/*
 * The constructor only builds this page's XAML layout; no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.ProjectSignInOut
{
    public partial class ProjectSignInOutPage : ContentPage
    {
        public ProjectSignInOutPage()
        {
            InitializeComponent();
        }
    }
}
