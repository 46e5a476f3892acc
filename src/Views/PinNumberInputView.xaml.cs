/*
 * A reusable view whose constructor only builds its XAML layout.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class PinNumberInputView : ContentView
    {
        public PinNumberInputView()
        {
            InitializeComponent();
        }
    }
}
