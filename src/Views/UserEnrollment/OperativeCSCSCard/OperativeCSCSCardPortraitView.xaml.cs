/*
 * A reusable view whose constructor only builds its XAML layout, nothing else.
 */
using Xamarin.Forms;

namespace Syrovex.Views.UserEnrollment.OperativeCSCSCard
{
    public partial class OperativeCSCSCardPortraitView : ContentView
    {
        public OperativeCSCSCardPortraitView()
        {
            InitializeComponent();
        }
    }
}
