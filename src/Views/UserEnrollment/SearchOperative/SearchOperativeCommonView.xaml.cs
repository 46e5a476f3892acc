using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syrovex.Views.UserEnrollment.SearchOperative
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOperativeCommonView : ContentView
    {
        /// <summary>
        /// Code-behind holds no logic; the search bar is declared in the XAML.
        /// </summary>
        public SearchOperativeCommonView()
        {
            // Builds the XAML-defined children; named elements stay null until this runs.
            // Must run first so SearchBarName exists before anything touches it.
            InitializeComponent();
        }
    }
}
