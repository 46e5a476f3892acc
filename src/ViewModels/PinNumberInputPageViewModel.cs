/*
 * Configures the PIN entry prompt from the "Page" navigation parameter. Initialize stores that
 * value in the inherited _fromPageName and sets PinText and SubTitle to match the requesting
 * screen. The case labels match the strings other view models pass, including nested values such
 * as "ManualUserSearchPage?Page=Evacuation". A missing or unrecognised value leaves the prompt
 * text unchanged.
 */
using Syrovex.Messages;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace Syrovex.ViewModels
{
	public class PinNumberInputPageViewModel : PinNumberInputViewViewModel, IInitialize
	{
		public PinNumberInputPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IAppSettingsService appSettingsService) : base(navigationService, pageDialogService, appSettingsService)
		{
		}

		public void Initialize(INavigationParameters parameters)
		{
			string page = parameters["Page"]?.ToString();
			// When the value is missing or empty, _fromPageName keeps its previous value.
			if (string.IsNullOrEmpty(page))
			{
				return;
			}

			_fromPageName = page;

			switch (_fromPageName)
			{
				case "Home":
					PinText = "Please enter your pin number";
					SubTitle = "Sign in or out using your pin number";
					break;
				case "Sign in":
					PinText = "Please enter sign in pin number";
					SubTitle = "Sign in or out using your pin number";
					break;
				case "Sign out":
					PinText = "Please enter sign out pin number";
					SubTitle = "Sign in or out using your pin number";
					break;
				case "Settings":
				case "Enrol":
				case "Identification":
				case "EvacuationUserListPage":
				// These labels carry the nested query text that ManualUserSearchPageViewModel
				// builds into its PIN navigation.
				case "ManualUserSearchPage?Page=Evacuation":
				case "ManualUserSearchPage?Page=FailedReport":
				case "ManualUserSearchPage?Page=FailedReportVerify":
				case "EvacuationAllUserListPage":
					PinText = "Please enter admin pin number";
					SubTitle = "Admin access using pin number";
					break;
				case "OnSite":
				case "SignInDetails":
					PinText = "Please enter admin pin number";
					SubTitle = "Unlock operative details";
					break;
				case "FailedReport":
					PinText = "Please enter admin pin number";
					SubTitle = "Unlock report log";
					break;
			}
		}
	}
}
