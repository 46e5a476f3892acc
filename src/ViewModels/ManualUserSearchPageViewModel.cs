/*
 * Lets the user pick an operative from a searchable list for one of three purposes, chosen in
 * SetUpPage from the "Page" navigation parameter. Changing SearchedText marks the page as loading.
 * An Rx pipeline waits for typing to pause, queries the database through GetOperativeDetailModels,
 * drops superseded searches and passes the newest result to UpdateList on the main thread. Tapping
 * an operative either stores it in a repository and navigates, or saves a failed sign-in/out
 * report. The telephone-details switch is tied to the shared admin-access flag in
 * AppSettingsRepository, which back, cancel and a saved report all reset to false.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using Syrovex.Database;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels
{
	public class ManualUserSearchPageViewModel : CommonViewModel
	{
		/// <summary>
		/// Starts as an empty string so the setter's Equals call has an instance to call on.
		/// </summary>
		string _searchedText = "";
		private ObservableCollection<OperativeDetailModel> _userList;

		/// <summary>
		/// Set only in SetUpPage. It decides what a tap does, where back goes, which database query
		/// runs and which PIN page mode is requested.
		/// </summary>
		private ManualSelectingUserFor _manualSelectingUserFor;

		/// <summary>
		/// When true, searches use GetManualSignOutList, which also runs for empty text; otherwise
		/// empty text skips the query.
		/// </summary>
		bool IsEvacuationPage = false;

		public DelegateCommand<OperativeDetailModel> ItemTappedCommand { get; set; }

		public string SearchedText
		{
			get => _searchedText;
			set 
			{
				// Only a real change shows the spinner. SetProperty then raises PropertyChanged,
				// which is the event the RxSearchEvent pipeline listens to.
				if (!_searchedText.Equals(value))
				{
					IsDataNotReady = true;
					IsLoading = true;
					LoadingMessage = "";
				}

				SetProperty(ref _searchedText, value);
			}
		}

		bool _isShowDetailsSwitchEnabled = true;
		/// <summary>
		/// False when the admin PIN is required for failed-identification logs. In that mode
		/// details are forced visible, the switch logic in ShowUserTelephoneDetails is skipped and
		/// BackClicked falls through to the base behaviour.
		/// </summary>
		public bool ShowMobileDetailsSwitchEnabled
		{
			get => _isShowDetailsSwitchEnabled;
			set => SetProperty(ref _isShowDetailsSwitchEnabled, value);
		}

		bool _showTelephoneDetails = false;
		public bool ShowTelephoneDetails
		{
			get => _showTelephoneDetails; 
			set 
			{
				// The guard means repeated assignments of the same value from SetUpPage do not
				// re-run ShowUserTelephoneDetails and its PIN navigation.
				if (_showTelephoneDetails != value)
				{
					SetProperty(ref _showTelephoneDetails, value);
					ShowUserTelephoneDetails();
				}
			}
		}


		bool _telephoneDetailsVisible = false;
		public bool TelephoneDetailsVisible
		{
			get => _telephoneDetailsVisible;
			set => SetProperty(ref _telephoneDetailsVisible, value);
		}

		public ObservableCollection<OperativeDetailModel> UserList { get => _userList; set => SetProperty(ref _userList, value); }

		public ManualUserSearchPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
		{
			Initialize(navigationService, pageDialogService);
			UserList = new ObservableCollection<OperativeDetailModel>();
			ItemTappedCommand = new DelegateCommand<OperativeDetailModel>(ListItemClicked);
			// Built once, so a single subscription serves every search for the lifetime of this
			// instance.
			RxSearchEvent();
		}

		private void ListItemClicked(OperativeDetailModel model)
		{
			switch (_manualSelectingUserFor)
			{
				case ManualSelectingUserFor.LogFPReport:
					ReportFailedSignInOutRepository.GetInstance.SetData(model);
					_navigationService.NavigateAsync("SignInOutCameraPage?Page=FailedReport");
					break;
				case ManualSelectingUserFor.LogFPReportVerify:
					// The tapped operative is recorded as the reporter before the report is saved.
					ReportFailedSignInOutRepository.GetInstance.LoggedByUserId = model.user_id;
					SaveFailedReportData();
					break;
				case ManualSelectingUserFor.Evacuation:
					SignInSignOutRepository.GetInstance().SetData(model);
					_navigationService.NavigateAsync("UserSignaturePage");
					break;
			}
		}

		public override void BackClicked()
		{
			// Cleared first so admin-only details are locked again whichever route back is taken.
			AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;

			if (LocalPropertiesStorage.GetIsSensorPresent())
			{
				Xamarin.Forms.MessagingCenter.Send(new Messages.FPVerifyBackMessage(), "FINGERPRINT_VERIFY_BACK_MESSAGE");
			}

			// The custom routes apply only while the switch is enabled. With the admin PIN mode,
			// which disables it, every purpose uses base.BackClicked.
			if (_manualSelectingUserFor == ManualSelectingUserFor.Evacuation && ShowMobileDetailsSwitchEnabled)
			{
				if (LocalPropertiesStorage.GetIsSensorPresent())
				{
					_navigationService.NavigateAsync("FPUserVerifyPage?Page=Evacuation");
				}
				else
				{
					_navigationService.NavigateAsync("EvacuationUserListPage");
				}
			}
			else if (_manualSelectingUserFor == ManualSelectingUserFor.LogFPReport && ShowMobileDetailsSwitchEnabled)
			{
				_navigationService.GoBackToRootAsync();
			}
			else if (_manualSelectingUserFor == ManualSelectingUserFor.LogFPReportVerify && ShowMobileDetailsSwitchEnabled)
			{
				if (LocalPropertiesStorage.GetIsSensorPresent())
				{
					_navigationService.NavigateAsync("FPUserVerifyPage?Page=FailedReportVerify");
				}
				else
				{
					_navigationService.NavigateAsync("ReportFailedSignInOutPage");
				}
			}
			else
			{
				base.BackClicked();
			}
		}

		private async void SaveFailedReportData()
		{
			// On success the fingerprint retry count is reset to 0, the admin flag is cleared and
			// the stack returns to root. On failure the user stays here and can tap again.
			bool isInserted = await SignInOutUtil.SaveDataForFailedSignInOut();
			if (isInserted)
			{
				LocalPropertiesStorage.SaveFPRetryCount(0); // Remove FP Count
				await _pageDialogService.DisplayAlertAsync("Alert", "Report saved successfully!", "Ok");
				AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;

				await _navigationService.GoBackToRootAsync();
			}
			else
			{
				await _pageDialogService.DisplayAlertAsync("Error", "something went wrong. Please try again", "Ok");
			}
		}

		private void RxSearchEvent()
		{
			// Throttle waits for 700 ms without a change, so typing "smi" quickly yields one
			// query. Each burst starts a fresh FromAsync, and Switch unsubscribes the previous one
			// so an older, slower result cannot replace a newer one. The query reads SearchedText
			// when it runs, not the value carried by the event.
			Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
				.Where(x => x.EventArgs.PropertyName == nameof(SearchedText))
				.Throttle(TimeSpan.FromMilliseconds(700))
				.Select(_ =>
					Observable.FromAsync(async arg =>
					{
						var myList = await GetOperativeDetailModels(SearchedText)
							.ConfigureAwait(false);

						// The token is cancelled when Switch drops this search, and the empty list
						// is returned in that case.
						if (arg.IsCancellationRequested)
						{
							return new ObservableCollection<OperativeDetailModel>();
						}

						return myList;
					})
				)
				.Switch()
				.Subscribe(
					mydata => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => UpdateList(mydata))
				);
		}

		/// <summary>
		/// Returns an empty collection without querying when the trimmed text is empty. For
		/// example, SearchedText "  " trims to "", no query runs, and UpdateList sees the untrimmed
		/// non-empty text and shows "No operatives found".
		/// </summary>
		async System.Threading.Tasks.Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
		{
			ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();
			if (IsEvacuationPage)
			{
				operatives = await _database.GetManualSignOutList(searchStr, false);
			}
			else
			{
				// Only the LogFPReport purpose asks the query for sign-in details.
				var isSignInDetails = _manualSelectingUserFor == ManualSelectingUserFor.LogFPReport;
				searchStr = searchStr?.Trim();
				if (!string.IsNullOrEmpty(searchStr))
					operatives = await _database.FindOperatives(searchStr, isSignInDetails, false);
			}

			return operatives;
		}

		private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
		{
			// Replaces the whole collection rather than editing it. A non-empty result stops
			// loading, and an empty one shows a message that depends on whether anything was
			// typed.
			UserList = operativeDetailModels;
			if (UserList.Count > 0)
			{
				StartLoading(false);
			}
			else
			{
				if (!string.IsNullOrEmpty(SearchedText)) { ErrorMessage("No operatives found"); }
				else { ErrorMessage("Search operatives by name or id"); }
			}
		}

		/// <summary>
		/// Runs only when ShowTelephoneDetails actually changes. Turning it on without admin access
		/// opens the PIN page with a Page value naming this page and its mode. Turning it off while
		/// access is held clears the flag and hides details. Other combinations do nothing.
		/// </summary>
		private void ShowUserTelephoneDetails()
		{
			if (ShowMobileDetailsSwitchEnabled)
			{
				if (ShowTelephoneDetails && !AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
				{
					switch (_manualSelectingUserFor)
					{
						case ManualSelectingUserFor.Evacuation:
							_navigationService.NavigateAsync("PinNumberInputPage?Page=ManualUserSearchPage?Page=Evacuation");
							break;
						case ManualSelectingUserFor.LogFPReport:
							_navigationService.NavigateAsync("PinNumberInputPage?Page=ManualUserSearchPage?Page=FailedReport");
							break;
						case ManualSelectingUserFor.LogFPReportVerify:
							_navigationService.NavigateAsync("PinNumberInputPage?Page=ManualUserSearchPage?Page=FailedReportVerify");
							break;
					}
				}
				else if (!ShowTelephoneDetails && AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
				{
					AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
					TelephoneDetailsVisible = false;
				}
			}
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			SetUpPage(parameters);
			StartLoading(false);
		}

		public override void CancelYesClicked()
		{
			AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
			base.CancelYesClicked();
		}

		void SetUpPage(INavigationParameters parameters)
		{
			// Any exception during setup is caught and ignored, leaving whatever state was already
			// set.
			try
			{
				string page = parameters["Page"]?.ToString();
				// Reset on every navigation so a reused instance does not keep evacuation mode
				// from an earlier visit.
				IsEvacuationPage = false;
				if (page != null)
				{
					switch (page)
					{
						case "Evacuation":
							_manualSelectingUserFor = ManualSelectingUserFor.Evacuation;
							NavTitle = EvacuationRepository.GetInstance().EvacuationTypeName;
							SubTitle = "Confirmation";
							HeaderText = "Who will confirm this evacuation?";
							IsBackButtonVisible = true;
							IsEvacuationPage = true;
							ShowMobileDetailsSwitchEnabled = true;
							break;
						case "FailedReport":
							_manualSelectingUserFor = ManualSelectingUserFor.LogFPReport;
							SubTitle = "Report a Problem - Identification";
							HeaderText = "Select operative that is having problems";
							IsBackButtonVisible = false;
							// With AdminPIN4FailedIdLog set, the switch is disabled and details
							// are always shown. Otherwise details follow the current admin flag.
							if (!AppSettingsRepository.GetInstance().AdminPIN4FailedIdLog)
							{
								ShowMobileDetailsSwitchEnabled = true;
								ShowTelephoneDetails = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;
								TelephoneDetailsVisible = ShowTelephoneDetails;
							}
							else
							{
								ShowMobileDetailsSwitchEnabled = false;
								ShowTelephoneDetails = true;
								TelephoneDetailsVisible = true;
							}
							break;
						case "FailedReportVerify":
							_manualSelectingUserFor = ManualSelectingUserFor.LogFPReportVerify;
							SubTitle = "Report a Problem - Reporter Identification";
							HeaderText = "Select who is reporting this problem";
							IsBackButtonVisible = true;
							if (!AppSettingsRepository.GetInstance().AdminPIN4FailedIdLog)
							{
								ShowMobileDetailsSwitchEnabled = true;
								ShowTelephoneDetails = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;
								TelephoneDetailsVisible = ShowTelephoneDetails;
							}
							else
							{
								ShowMobileDetailsSwitchEnabled = false;
								ShowTelephoneDetails = true;
								TelephoneDetailsVisible = true;
							}
							break;
						default:
							break;
					}

					// Re-syncs the details with the shared admin flag whenever the switch is
					// enabled. For Evacuation this is the only place they are set.
					if (AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList && ShowMobileDetailsSwitchEnabled)
					{
						ShowTelephoneDetails = true;
						TelephoneDetailsVisible = true;
					}
					else if(!AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList && ShowMobileDetailsSwitchEnabled)
					{
						ShowTelephoneDetails = false;
						TelephoneDetailsVisible = false;
					}
				}
			}
			catch (NullReferenceException) { } catch (Exception) { }
		}
	}
}
