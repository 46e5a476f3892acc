/*
 * Drives a Prism page where the user picks a new location (project) and, optionally, one of its
 * zones, then moves the device to it on the server. On navigation it subscribes to background sync
 * messages, fetches the locations, flags the current location and zone, and fills an expandable
 * list that search text can filter. Tapping a location expands it and enables Update, and tapping
 * a zone toggles it. Update checks the pick against stored settings, asks for confirmation, posts
 * the change and starts a sync. The sync result message then ends the loading state, while
 * _isShowSyncStatus blocks leaving or updating until it arrives.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Helper;
using Syrovex.Messages;
using Syrovex.Models;
using Syrovex.Network;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
	public class ChangeProjectPageViewModel : CommonViewModel
	{
		IRestService _restService;
		/// <summary>
		/// Set only after the server accepts the change, and cleared when the sync result arrives;
		/// OnSuccess and OnFailure act only while it is true.
		/// </summary>
		private bool _isShowSyncStatus = false;

		/// <summary>
		/// Current pick used by Update: the location is set while its row is expanded, and the zone
		/// while a child row is selected.
		/// </summary>
		LocationApiResultModel _selecetdLocation;
		ZonesModel _selectedZone;

		private string _currentProjectName;
		public string CurrentProjectName
		{
			get
			{
				return _currentProjectName;
			}
			set
			{
				SetProperty(ref _currentProjectName, value);
			}
		}
		private string _searchString;
		public string SearchString
		{
			get
			{
				return _searchString;
			}
			set
			{
				SetProperty(ref _searchString, value);
			}
		}

		/// <summary>
		/// Full server result; ExpendableList is rebuilt from it on every filter change.
		/// </summary>
		public List<LocationApiResultModel> LocationsList { get; set; }

		private ObservableCollection<ExpendableParentModel> _expendableList;
		public ObservableCollection<ExpendableParentModel> ExpendableList { get => _expendableList; set => SetProperty(ref _expendableList, value); }

		private bool _isBusy = false;
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				SetProperty(ref _isBusy, value);
			}
		}
		private bool _isUpdateButtonEnable = false;
		public bool IsUpdateButtonEnable
		{
			get
			{
				return _isUpdateButtonEnable;
			}
			set
			{
				SetProperty(ref _isUpdateButtonEnable, value);
			}
		}
		/// <summary>
		/// Last tapped rows, so a repeat tap toggles the same row and a tap on another row undoes
		/// the previous one.
		/// </summary>
		ExpendableParentModel _oldSelectedLocation = null;
		ExpendableChildModel _oldSelectedZone = null;

		public Command<ExpendableParentModel> LocationSelectedCommand { get; set; }
		public Command<ExpendableChildModel> ZoneSelectedCommand { get; set; }

		public DelegateCommand TextChangedCommand { get; set; }
		public DelegateCommand UpdateCommand { get; set; }


		public ChangeProjectPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
		{
			Initialize(navigationService, pageDialogService);

			NavTitle = "Change Project";
			_restService = new RestService();

			LocationSelectedCommand = new Command<ExpendableParentModel>((item) => ExecuteLocationCommand(item));
			ZoneSelectedCommand = new Command<ExpendableChildModel>((item) => ExecuteZoneCommand(item));

			TextChangedCommand = new DelegateCommand(TextChanged);
			UpdateCommand = new DelegateCommand(UpdateClicked);

			_expendableList = new ObservableCollection<ExpendableParentModel>();

			ExpendableList = new ObservableCollection<ExpendableParentModel>();

		}

		private void UpdateClicked()
		{
			// A collapsed location leaves _selecetdLocation null, so the tap is ignored even
			// though the button stays enabled; otherwise a picked zone chooses the zone variant.
			if (IsUpdateButtonEnable)
			{
				if (!_isShowSyncStatus)
				{
					if (_selecetdLocation != null)
					{
						if (_selectedZone != null)
						{
							StartLoading(true);
							UpdateProject(true);
						} else
						{
							StartLoading(true);
							UpdateProject(false);
						}
					}
				}
			}
		}

		private void TextChanged()
		{
			// Whitespace-only text trims to empty and reloads the unfiltered list.
			string filterStr = SearchString.Trim();
			if (!string.IsNullOrEmpty(filterStr))
			{
				LoadExpendableListData(filterStr);
			} else
			{
				LoadExpendableListData(null);
			}
		}

		private void ExecuteZoneCommand(ExpendableChildModel childModel)
		{
			// A second tap on the same zone flips it, e.g. selected to unselected, while a
			// different zone deselects the old one and selects the new.
			if (_oldSelectedZone == childModel)
			{
				childModel.IsSelected = !childModel.IsSelected;
			} else
			{
				if (_oldSelectedZone != null)
				{
					_oldSelectedZone.IsSelected = false;
				}

				childModel.IsSelected = true;
			}
			// Kept even when deselected, so the next tap on it selects it again.
			_oldSelectedZone = childModel;
			if (childModel.IsSelected)
			{
				_selectedZone = childModel.Zone;
			} else
			{
				_selectedZone = null;
			}

		}

		private void ExecuteLocationCommand(ExpendableParentModel item)
		{
			if (_oldSelectedLocation == item)
			{
				item.Expanded = !item.Expanded;
			} else
			{
				if (_oldSelectedLocation != null)
				{
					_oldSelectedLocation.Expanded = false;
					// The previous location's zones are deselected as it collapses.
					_oldSelectedLocation.ResetChildSelection();
				}

				item.Expanded = true;
			}
			_oldSelectedLocation = item;
			// Any location tap, even re-tapping the same one, drops the zone, so a zone must be
			// picked again.
			_selectedZone = null;
			if (item.Expanded)
			{
				_selecetdLocation = item.Location;
				IsUpdateButtonEnable = true;
			} else
			{
				_selecetdLocation = null;
				IsUpdateButtonEnable = true;
			}

		}


		private void LoadExpendableListData(string filter = null)
		{
			try
			{
				// The return inside try still runs finally, so a skipped call also clears IsBusy
				// and disables Update.
				if (IsBusy)
					return;
				IsBusy = true;
				ExpendableList.Clear();

				if (LocationsList != null && LocationsList.Count > 0)
				{
					foreach (LocationApiResultModel item in LocationsList)
					{
						if (string.IsNullOrEmpty(filter))
						{
							ExpendableList.Add(new ExpendableParentModel(item, false));
						} else
						{
							// Case-insensitive substring match, e.g. filter "ab" keeps
							// location_name "CAB-1".
							if (item.location_name.ToLower().Contains(filter.ToLower()))
							{
								ExpendableList.Add(new ExpendableParentModel(item, false));
							}
						}
					}
				}
			}
			catch (Exception)
			{
				IsBusy = false;
			}
			finally
			{
				IsBusy = false;
				// Rebuilt rows start collapsed with nothing selected, so Update is disabled until
				// a location is tapped again.
				IsUpdateButtonEnable = false;
			}
		}

		public override void CancelYesClicked()
		{
			if (!_isShowSyncStatus)
				_navigationService.GoBackToRootAsync();
		}


		private async void GetLocationsList()
		{
			LocationsList = await _restService.GetLocationsListApiAsync();
			// Flags are set before rows are built, so new rows see IsCurrent.
			FindCurrentProject();
			if (LocationsList != null && LocationsList.Count > 0)
			{
				LoadExpendableListData();
				StartLoading(false);
			} else
			{
				ErrorMessage("No project found");
			}
		}

		private void FindCurrentProject()
		{
			// Zones are flagged only inside the location matching the stored location_id.
			if (LocationsList != null && LocationsList.Count > 0)
			{
				foreach (LocationApiResultModel item in LocationsList)
				{
					if (item.location_id == AppSettingsRepository.GetInstance().LocationDetails.location_id)
					{
						item.IsCurrent = true;
						if (item.Zones != null && item.Zones.Count > 0)
						{
							foreach (ZonesModel zone in item.Zones)
							{
								if (zone.zone_id == AppSettingsRepository.GetInstance().LocationDetails.zone_id)
								{
									zone.IsCurrent = true;
								}
							}
						}
					}
				}
			}
		}

		private async void UpdateSelectedLocationZone(bool isZone)
		{
			string message = "";
			if (isZone)
			{
				message = "Do you want to change project to '" + _selecetdLocation.location_name + "' with zone '" + _selectedZone.zone_name + "' ?";
			} else
			{
				message = "Do you want to change project to '" + _selecetdLocation.location_name + "' ?";
			}
			// Yes posts the change with loading still shown; No just ends loading.
			bool action = await _pageDialogService.DisplayAlertAsync("Alert", message, "Yes", "No");
			if (action)
			{
				UpdateLocationAndZoneToServer(isZone);
			} else
			{
				StartLoading(false);
			}
		}

		private async void UpdateLocationAndZoneToServer(bool isZone)
		{
			// The device id is awaited while the request is built; zone_id is filled only for the
			// zone variant.
			UpdateLocationZoneToServerModel data = new UpdateLocationZoneToServerModel
			{
				location_id = _selecetdLocation.location_id,
				device_unique_id = await DeviceInfoHelper.GetInstance.GetUniqueDeviceId(),
			};
			if (isZone)
			{
				data.zone_id = _selectedZone.zone_id;
			}

			bool conn = DeviceInfoHelper.GetInstance.IsDeviceConnected;
			if (conn)
			{
				bool isUpdated = await _restService.UpdateLocationApiAsync(data);
				if (isUpdated)
				{
					LocalPropertiesStorage.WriteInLocalLog("ProjectChanged");
					// Loading stays on with a new message; OnSuccess or OnFailure ends it when the
					// sync reports back.
					_isShowSyncStatus = true;
					LoadingMessage = "Setting up new project...";
					DatabaseSyncHelper databaseSyncService = new DatabaseSyncHelper(null, null);
					SyncStartState startStatus = await databaseSyncService.StartSync("Manual sync request");
				} else
				{
					StartLoading(false);
					await _pageDialogService.DisplayAlertAsync("Alert", "Unable to update project please try again.", "Ok");
				}
			} else
			{
				StartLoading(false);
				await _pageDialogService.DisplayAlertAsync("Alert", "Unable to connect to server. Please check internet connection.", "Ok");
			}
		}

		private async void ValidateSyncData()
		{
			// A local device model after sync means setup succeeded and the page returns to root;
			// CancelYesClicked navigates only if OnSuccess has cleared _isShowSyncStatus by the
			// time this lookup returns.
			DeviceModel currentDeviceModel = await DatabaseManager.GetInstance().GetDeviceModel();
			if (currentDeviceModel != null)
			{
				CancelYesClicked();
			} else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_navigationService.NavigateAsync("ErrorMessagePage?tag=DataNotFound");
				});
			}

		}

		private async void UpdateProject(bool isZones)
		{
			if (AppSettingsRepository.GetInstance().LocationDetails != null)
			{
				// Choosing the stored location again only changes anything when a different zone
				// is picked; otherwise an alert shows and loading stops.
				if (AppSettingsRepository.GetInstance().LocationDetails.location_id == _selecetdLocation.location_id)
				{
					if (isZones)
					{
						if (AppSettingsRepository.GetInstance().LocationDetails.zone_id == _selectedZone.zone_id)
						{
							await _pageDialogService.DisplayAlertAsync("Alert", "You have already selected '" + _selecetdLocation.location_name + "' with zone '" + _selectedZone.zone_name + "'.", "Ok");
							StartLoading(false);
						} else
						{
							UpdateSelectedLocationZone(isZones);
						}
					} else
					{
						await _pageDialogService.DisplayAlertAsync("Alert", "You have already selected '" + _selecetdLocation.location_name + "'.", "Ok");
						StartLoading(false);
					}
				} else
				{
					UpdateSelectedLocationZone(isZones);
				}
			}
		}

		/// <summary>
		/// Resets sign-in state, then checks the synced data before clearing the flag.
		/// </summary>
		public void OnSuccess()
		{
			if (_isShowSyncStatus)
			{
				SignInSignOutRepository.GetInstance().Reset();
				ValidateSyncData();
				StartLoading(false);
				_isShowSyncStatus = false;

			}
		}

		/// <summary>
		/// The arguments are not used; every failure shows the same alert.
		/// </summary>
		public async void OnFailure(SignInOutErrorEnum errorEnum, string message)
		{
			if (_isShowSyncStatus)
			{
				await _pageDialogService.DisplayAlertAsync("Alert", "Unable to update project please try again.", "Ok");
				StartLoading(false);
				_isShowSyncStatus = false;
			}
		}

		private void RegisterMessagingCenterForSync()
		{
			// Handlers touch UI state, so each result is moved to the main thread; InProcess is
			// ignored.
			MessagingCenter.Subscribe<SyncStatusMessage>(this, "BackgroundSync", (message) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					switch (message.syncStatus)
					{
						case SyncResultStatus.CompletedOnSuccess:
							OnSuccess();
							break;

						case SyncResultStatus.InProcess:
							break;

						case SyncResultStatus.StopOnError:
							OnFailure(SignInOutErrorEnum.NOT_FOUND, "Try again");
							break;
					}
				});
			});
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			// Subscribes before loading so the sync started by a later update can report back
			// here.
			RegisterMessagingCenterForSync();
			CurrentProjectName = AppSettingsRepository.GetInstance().LocationDetails.location_name;
			GetLocationsList();
		}
	}
}
