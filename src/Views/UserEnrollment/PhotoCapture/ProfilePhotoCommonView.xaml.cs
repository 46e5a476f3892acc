/*
 * Partial code-behind with no logic beyond loading its XAML-defined layout.
 */
namespace Syrovex.Views.UserEnrollment.PhotoCapture
{
    public partial class ProfilePhotoCommonView
    {
        public ProfilePhotoCommonView()
        {
            InitializeComponent();
        }
    }
}
