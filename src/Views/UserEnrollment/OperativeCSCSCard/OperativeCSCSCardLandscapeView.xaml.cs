/*
 * Content view that the card page swaps in for landscape orientation, built only from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.UserEnrollment.OperativeCSCSCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperativeCSCSCardLandscapeView : ContentView
    {
        public OperativeCSCSCardLandscapeView()
        {
            InitializeComponent();
        }
    }
}
