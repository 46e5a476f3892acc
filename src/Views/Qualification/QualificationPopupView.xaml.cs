/*
 * A Rg.Plugins.Popup page whose constructor only builds its XAML layout.
 */
using Rg.Plugins.Popup.Pages;

namespace Syrovex.Views.Qualification
{
    public partial class QualificationPopupView : PopupPage
    {
        public QualificationPopupView()
        {
            InitializeComponent();
        }
    }
}
