/*
 * Shows the operatives currently signed in, filtered by search text and zone. The list is
 * refreshed when the tab becomes active and after a successful background sync while the flow is
 * OnSite. DisplayChanges reloads the full list and the zones and then reselects the previous zone.
 * Search and zone changes go through a throttled Rx pipeline into UpdateList. The admin details
 * view uses the shared IsAdminAccessForViewMoreDetailSigninList flag and is unlocked through the
 * PIN page.
 */
using Syrovex.Database;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
	public class OnSitePageViewModel : CommonViewModel
	{
		/// <summary>
		/// Index 0 in the zone picker. GetOperativeDetailModels treats index 0 as "no zone filter"
		/// (zoneId -1), not as zone_id 0.
		/// </summary>
		readonly LocationDetailsModel AllZones = new LocationDetailsModel { zone_name = "All Zones", zone_id = 0 };
		private const string ADMIN_VIEW_TEXT = "Operative Details";
		private const string DEFAULT_VIEW_TEXT = "Hide Details";

		string _viewButtonText = ADMIN_VIEW_TEXT;
		bool _viewButtonEnable = false;
		/// <summary>
		/// Read once at construction. DisplayChanges re-reads it on every activation.
		/// </summary>
		bool _isAdminViewSelected = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;

		/// <summary>
		/// {1} is "" or "s". For example, 1 gives "Currently 1 operative on site" and 3 gives
		/// "Currently 3 operatives on site".
		/// </summary>
		const string OPERATIVES_COUNT_TEXT_FORMATE = "Currently {0} operative{1} on site";
		int _noOfUserSignedIn;
		private string _searchText;

		int _zoneSelecetdIndex;
		ObservableCollection<OperativeDetailModel> _signinSignoutItemModelList;
		private ObservableCollection<LocationDetailsModel> _zonesList;

		public DelegateCommand EvacutionButtonClicked { get; set; }

		public Command ToggledViewCommand { get; set; }
		public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }

		public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }
		public string ViewButtonText
		{
			get => _viewButtonText;
			set => SetProperty(ref _viewButtonText, value);
		}

		public bool ViewButtonEnable
		{
			get => _viewButtonEnable;
			set
			{
				SetProperty(ref _viewButtonEnable, value);
				// ChangeCanExecute makes the bound button re-query the ViewButtonEnable predicate.
				ToggledViewCommand?.ChangeCanExecute();
			}
		}

		public bool IsAdminViewSelected
		{
			get => _isAdminViewSelected;
			set
			{
				// The button text always shows the opposite action: with admin view on it reads
				// "Hide Details".
				if (value)
				{
					ViewButtonText = DEFAULT_VIEW_TEXT;
				}
				else
				{
					ViewButtonText = ADMIN_VIEW_TEXT;
				}
				SetProperty(ref _isAdminViewSelected, value);
			}
		}

		public int ZoneSelecetdIndex { get => _zoneSelecetdIndex; set => SetProperty(ref _zoneSelecetdIndex, value); }
		public ObservableCollection<OperativeDetailModel> SigninSignoutItemModelList { get => _signinSignoutItemModelList; set => SetProperty(ref _signinSignoutItemModelList, value); }
		public ObservableCollection<LocationDetailsModel> ZonesList { get => _zonesList; set => SetProperty(ref _zonesList, value); }

		public OnSitePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
		{
			// The sync handler refreshes only while this flow is marked as current.
			AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.OnSite;
			Initialize(navigationService, pageDialogService);

			IsMainTabbedPage = true;
			EvacutionButtonClicked = new DelegateCommand(OnEvacutionButtonClicked);
			UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);
			ToggledViewCommand = new Command(OnToggledViewCommand, () => ViewButtonEnable);
			SigninSignoutItemModelList = new ObservableCollection<OperativeDetailModel>();
			ZonesList = new ObservableCollection<LocationDetailsModel> { AllZones };
			RegisterMessagingCenterForSync();
			IsActiveChanged += HandleIsActive;
			RxSearchEvent();
		}

		private void OnEvacutionButtonClicked()
		{
			AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.Evacuation;
			_navigationService.NavigateAsync("EvacuationTypePage");
		}

		void HandleIsActive(object sender, EventArgs args)
		{
			if (IsActive)
			{
				AppSettingsRepository.GetInstance().CurrentFlowProcess = TypeOfFlow.OnSite;
				DisplayChanges();
			}
		}

		private async void DisplayChanges()
		{
			// The spinner is shown only when nothing is displayed yet, so a refresh does not blank
			// a visible list.
			if (SigninSignoutItemModelList == null || !(SigninSignoutItemModelList.Count > 0))
			{
				StartLoading(true);
			}

			IsAdminViewSelected = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList;

			// Fire-and-forget unfiltered load that also recomputes the on-site count in SubTitle.
			GetListAndUpdateList(string.Empty);
			if (AppSettingsRepository.GetInstance().ShowSigninOperatives)
			{
				if (ZonesList != null)
				{
					// The selection is remembered by zone_id before the list is replaced, so the
					// same zone stays selected even if its position changes. For example, zone 7
					// at old index 2 and new index 3 becomes index 3. A zone that no longer exists
					// falls back to AllZones.
					LocationDetailsModel zone = ZonesList.ElementAtOrDefault(ZoneSelecetdIndex) ?? AllZones;
					ZonesList = new ObservableCollection<LocationDetailsModel>(await _database.GetAllLocationZones());
					if (ZonesList != null)
					{
						var selectZone = ZonesList.FirstOrDefault(x => x.zone_id == zone.zone_id) ?? AllZones;
						if (selectZone != null)
						{
							await Task.Delay(100);
							// Changing ZoneSelecetdIndex also feeds the Rx pipeline, which
							// triggers a filtered reload for the restored zone.
							ZoneSelecetdIndex = ZonesList.IndexOf(selectZone);
						}
					}
				}
			}
			else
			{
				ErrorMessage("This device does not have permission to view On Site operatives.");
			}
		}

		async Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
		{
			// An index of 0 or below means all zones. For example, index 2 filters by
			// ZonesList[2].zone_id.
			int zoneId = -1;
			if (ZoneSelecetdIndex > 0)
			{
				zoneId = ZonesList[ZoneSelecetdIndex].zone_id;
			}

			var operatives = await _database.GetSignedInUsers(searchStr, zoneId);

			return operatives;
		}

		private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
		{
			SigninSignoutItemModelList = operativeDetailModels;
			if (SigninSignoutItemModelList.Count > 0)
			{
				StartLoading(false);
			}
			else
			{
				if (!string.IsNullOrEmpty(SearchText))
				{
					SearchErrorMessage("Search not found");
				}
				else
				{
					SearchErrorMessage("No operatives signed-in");
				}
			}
		}

		private async void GetListAndUpdateList(string searchString)
		{
			// The list is always fetched but shown only with ShowSigninOperatives. The count and
			// button state change only for an empty search, so a filtered search does not alter
			// the on-site total.
			var list = await GetOperativeDetailModels(searchString);
			if (AppSettingsRepository.GetInstance().ShowSigninOperatives)
			{
				UpdateList(list);
			}

			if (string.IsNullOrEmpty(searchString))
			{
				_noOfUserSignedIn = list.Count;
				if (_noOfUserSignedIn > 0)
				{
					ViewButtonEnable = true;
					string placeHolderString = _noOfUserSignedIn == 1 ? "" : "s";
					SubTitle = string.Format(OPERATIVES_COUNT_TEXT_FORMATE, _noOfUserSignedIn, placeHolderString);
				}
				else
				{
					ViewButtonEnable = false;
					SubTitle = "No Operatives on Site";
				}
			}
		}

		private void RxSearchEvent()
		{
			// Both search text and zone changes share one throttle, so a zone change made while
			// typing merges into the same query. Switch discards superseded results.
			Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
				.Where(x => x.EventArgs.PropertyName == nameof(SearchText) || x.EventArgs.PropertyName == nameof(ZoneSelecetdIndex))
				.Throttle(TimeSpan.FromMilliseconds(700))
				.Select(_ =>
					Observable.FromAsync(async arg =>
					{
						var myList = await GetOperativeDetailModels(SearchText)
							.ConfigureAwait(false);

						if (arg.IsCancellationRequested)
						{
							return new ObservableCollection<OperativeDetailModel>();
						}

						return myList;
					})
				)
				.Switch()
				.Subscribe(
					mydata => Device.BeginInvokeOnMainThread(() => UpdateList(mydata))
				);
		}

		void OnToggledViewCommand()
		{
			// Without admin access the PIN page is opened in OnSite mode. With it, the shared flag
			// and the local state are cleared together and the list is reloaded.
			if (!IsAdminViewSelected)
			{
				_navigationService.NavigateAsync("PinNumberInputPage?Page=OnSite");
			}
			else
			{
				if (AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
				{
					IsAdminViewSelected = AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList = false;
					GetListAndUpdateList(string.Empty);
				}
			}
		}

		public void OnOperativeSelected(OperativeDetailModel itemModel)
		{
			// The operative is stored before either navigation so the next page can read it.
			SignInSignOutRepository.GetInstance().SetData(itemModel);
			if (AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList)
			{
				_navigationService.NavigateAsync("SigninDetailPage");
			}
			else
			{
				_navigationService.NavigateAsync("PinNumberInputPage?Page=SignInDetails");
			}
		}

		void RegisterMessagingCenterForSync()
		{
			// Subscribed once in the constructor. Only a successful sync refreshes, only while the
			// OnSite flow is current, and always on the main thread.
			MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", (message) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					switch (message.syncStatus)
					{
						case SyncResultStatus.CompletedOnSuccess:
							if (AppSettingsRepository.GetInstance().CurrentFlowProcess == TypeOfFlow.OnSite)
							{
								DisplayChanges();
							}
							break;
						case SyncResultStatus.InProcess:
							break;
						case SyncResultStatus.StopOnError:
							break;
					}
				});
			});
		}
	}
}
