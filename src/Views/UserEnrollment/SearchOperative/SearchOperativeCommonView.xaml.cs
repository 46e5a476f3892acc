using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.UserEnrollment.SearchOperative
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOperativeCommonView : ContentView
    {
        public SearchOperativeCommonView()
        {
            // Builds the XAML-defined children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
