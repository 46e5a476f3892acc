/*
 * A reusable Xamarin.Forms content view whose layout comes from its XAML, compiled at build time.
 */
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syrovex.CustomViews;
using Plugin.Media.Abstractions;
using Syrovex.ViewModels;
using Syrovex.Models;
using Plugin.Media;
using Syrovex.Converters;

namespace Syrovex.Views.WorkBreakStructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkBreakStructureCommonView : ContentView
    {

        public WorkBreakStructureCommonView()
        {
            // Builds the elements declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
