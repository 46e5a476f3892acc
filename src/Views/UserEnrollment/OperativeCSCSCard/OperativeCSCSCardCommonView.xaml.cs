/*
 * Code-behind whose constructor only builds the view from its XAML markup.
 */
namespace Syrovex.Views.UserEnrollment.OperativeCSCSCard
{
    public partial class OperativeCSCSCardCommonView
    {
        public OperativeCSCSCardCommonView()
        {
            InitializeComponent();
        }
    }
}
