/*
 * Content view whose constructor only builds its declared layout.
 */
using Xamarin.Forms;

namespace Syrovex.Views
{
    public partial class FingerPrintImageView : ContentView
    {
        public FingerPrintImageView()
        {
            InitializeComponent();
        }
    }
}
