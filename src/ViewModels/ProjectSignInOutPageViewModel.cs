/*
 * Lets the signed-in user choose which location to sign in to or out of. Each arrival on the page
 * reloads locations from the data service, maps them, and preselects the one saved as this user's
 * default, matched by their unique id. The visible list is rebuilt from the full set whenever the
 * filter changes, and the selected location is kept and shown first. Next checks the online
 * induction state for the chosen location, then stores its location and client as overrides on the
 * sign-in service. It also saves that location as the user's new default before moving on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrovex.Models;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Services;
using MvvmHelpers;
using System.Collections.Specialized;
using Syrovex.Helper;
using Syrovex.Database.Tables;
using static Xamarin.Essentials.Permissions;
using Syrovex.Utils;
using Xamarin.Essentials;


namespace Syrovex.ViewModels
{
    public class ProjectSignInOutPageViewModel : CommonViewModel
    {
        private readonly IConsoleLogger _consoleLogger;
        private readonly IDataService _dataService;
        private readonly ISignInSignOutService _signInSignOutService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly ILocalStorageService _localStorageService;
        private readonly IModelMapper _modelMapper;
        private readonly ICommonService _commonService;

        public Command<LocationModel> SelectCommand { get; set; }

        /// <summary>
        /// Setting the filter rebuilds the shown list every time, even when the text is unchanged.
        /// </summary>
        private string _filter;

        public string Filter
        {
            set
            {
                SetProperty(ref _filter, value);
                OrderLocations();
            }
            get => _filter;
        }

        public ObservableRangeCollection<LocationModel> Locations { set; get; } =
            new ObservableRangeCollection<LocationModel>();

        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        bool _isBusy = false;

        /// <summary>
        /// Full mapped set of locations; Locations holds only the filtered, ordered view of it.
        /// </summary>
        List<LocationModel> _locationData = new List<LocationModel>();

        public ProjectSignInOutPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDynamicAlertService dynamicAlertService, IConsoleLogger consoleLogger, ISignInSignOutService signInSignOutService,
            IAppSettingsService appSettingsService, IDataService dataService, ILocalStorageService localStorageService,
            IModelMapper modelMapper, ICommonService commonService)
        {

            Init(navigationService, pageDialogService, dynamicAlertService);
            _consoleLogger = consoleLogger;
            _dataService = dataService;
            _signInSignOutService = signInSignOutService;
            _appSettingsService = appSettingsService;
            _localStorageService = localStorageService;
            _modelMapper = modelMapper;
            _commonService = commonService;
            SelectCommand = new Command<LocationModel>((item => OnSelectCommand(item)));
            InitViewModel();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            GetLocations();
        }

        public override async void NextClicked()
        {
            // Only the first selected location is used, and OnSelectCommand keeps the selection to
            // one item.
            if (IsNextButtonEnable)
            {
                var location = _locationData.FirstOrDefault(x => x.IsSelected);
                if (location != null)
                {
                    var state = await _dataService.GetOnlineInductionState(_signInSignOutService.UserID, location.Id);
                    // A failed induction check returns here, before any override or default is
                    // written.
                    if (await _commonService.FailedOnlineInductionCheck(_pageDialogService, state)) return;
                    
                    _signInSignOutService.LocationOverride = location.Id;
                    _signInSignOutService.ClientIdOverride = location.ClientId;

                    var userGuid = _signInSignOutService.UserGuid;
                    var userDefaults = _localStorageService.GetUserLocationDefaults();
                    // Replaces the first stored default for this user guid with the new location,
                    // then writes the whole list back.
                    var userDefault = userDefaults.FirstOrDefault(x => x.UniqueUserId == userGuid.ToString());
                    if (userDefault != null)
                    {
                        userDefaults.Remove(userDefault);
                    }
                    userDefaults.Add(new UserLocationDefaultModel()
                    {
                        UniqueUserId = userGuid.ToString(),
                        LocationId = location.Id
                    });
                    _localStorageService.SetUserLocationDefaults(userDefaults);
                    GoToNext();
                }
            }
        }

        public override void BackClicked()
        {
            // Clearing the overrides makes later steps fall back to the app's own location and
            // client.
            _signInSignOutService.LocationOverride = null;
            _signInSignOutService.ClientIdOverride = null;
            base.BackClicked();
        }

        private void OnSelectCommand(LocationModel model)
        {
            // Single selection: every selected item is cleared before the tapped one is marked.
            // Locations is not reordered here, so the pick stays in place until the filter
            // changes.
            DeselectSelectedItems();

            var selectedLocation = _locationData.FirstOrDefault(x => x.Id == model.Id);
            if (selectedLocation != null)
            {
                selectedLocation.IsSelected = selectedLocation.Id == model.Id;
            }

            IsNextEnabled();
        }

        private void DeselectSelectedItems()
        {
            var selectedItems = _locationData.Where(x => x.IsSelected);
            if (selectedItems.Any())
            {
                foreach (var item in selectedItems)
                {
                    // Applied only to items already selected, so this always sets them to false.
                    item.IsSelected = !item.IsSelected;
                }
            }
        }

        private void InitViewModel()
        {
            NavTitle = _appSettingsService.HeaderTitle;
            Title = _signInSignOutService.IsSignInItem ? "Welcome" : "Good Bye";
            SubTitle = _signInSignOutService.IsSignInItem ? "Sign In - Projects" : "Sign Out - Projects";
            TitleIcon = _appSettingsService.HeaderIcon;
            GradientStartColor = _appSettingsService.StartGradientColor;
            GradientEndColor = _appSettingsService.EndGradientColor;
        }

        /// <summary>
        /// async void: exceptions are caught here, logged and reported to the worker; loading stops
        /// on both paths.
        /// </summary>
        private async void GetLocations()
        {
            try
            {
                StartLoading(true);
                IsBusy = true;

                var locations = await _dataService.GetLocations();
                if (locations == null || !locations.Any())
                {
                    ErrorMessage("No locations found");
                }
                else
                {
                    var userGuid = _signInSignOutService.UserGuid;
                    var userDefaults = _localStorageService.GetUserLocationDefaults();
                    var userDefault = userDefaults
                        .FirstOrDefault(x => x.UniqueUserId == userGuid.ToString());
                    // Cleared before refilling so that returning to the page does not duplicate
                    // entries.
                    _locationData.Clear();
                    locations.ForEach(x => {
                        var target = _modelMapper.MapModel(x);
                        // Example: if the user's saved default is location 7, only the mapped
                        // location with Id 7 starts selected; with no saved default, none are.
                        target.IsSelected = userDefault != null && userDefault.LocationId == target.Id;
                        _locationData.Add(target);
                    });
                    OrderLocations();
                }
               
                StartLoading(false);
            }
            catch (Exception ex)
            {
                _consoleLogger.WriteLine(ex.StackTrace);
                ErrorMessage("Unable to load locations");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OrderLocations()
        {
            Locations.Clear();
            // Filtering is a case-insensitive substring match on Name, and the selected item
            // passes even when it does not match. With C selected, names A, B and C show as C, A,
            // B; the filter "a" shows C then A.
            var orderLocationsList = string.IsNullOrEmpty(_filter) ?
                _locationData.OrderByDescending(x => x.IsSelected).ThenBy(x => x.Name) :
                _locationData.Where(x => x.Name.ToLower().Contains(_filter.ToLower()) || x.IsSelected)
                    .OrderByDescending(x => x.IsSelected).ThenBy(x => x.Name);
            // Next availability is recomputed from the full set, not from the filtered view.
            Locations.AddRange(orderLocationsList, NotifyCollectionChangedAction.Add);
            IsNextEnabled();
        }

        private void IsNextEnabled() => IsNextButtonEnable = _locationData.Any(x => x.IsSelected);

        private async void GoToNext()
        {
            // Moving on is delegated to the shared service along with this page's navigation
            // service.
            _commonService.GoToNextSignInPage(_navigationService);
        }
    }
}
