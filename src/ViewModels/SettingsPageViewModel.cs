/*
 * Sets up the shared PIN entry view model for the settings screen: it tags the source page as
 * "Settings", shows an admin PIN prompt and hides Cancel.
 */
using Syrovex.Services;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels
{
	public class SettingsPageViewModel : PinNumberInputViewViewModel
	{
		public SettingsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IAppSettingsService appSettingsService) : 
        base(navigationService, pageDialogService, appSettingsService)
		{
            _fromPageName = "Settings";
			PinText = "Please enter admin pin number";
            IsCancelButtonVisible = false;
		}
	}
}
