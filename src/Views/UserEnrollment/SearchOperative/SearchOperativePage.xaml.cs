/*
 * The constructor only builds this page's XAML layout, with no other logic.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment.SearchOperative
{
    public partial class SearchOperativePage : ContentPage
    {
        public SearchOperativePage()
        {
            InitializeComponent();
        }
    }
}
