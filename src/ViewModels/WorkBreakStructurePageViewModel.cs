/*
 * Lets the signed-in user choose one work break structure (WBS) entry before the camera or face
 * step of signing in or out. Active WBS types are loaded from the data service into _WBSData, with
 * the user's last choice pre-selected from local storage. OrderWBSList then copies a filtered,
 * sorted view of them into the bound WBSList. Selecting an item keeps at most one selected and
 * enables Next. NextClicked saves the choice to the sign-in service and as the user's stored
 * default, then navigates on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrovex.Models;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using MvvmHelpers;
using System.Collections.Specialized;

namespace Syrovex.ViewModels
{
    public class WorkBreakStructurePageViewModel : CommonViewModel
    {
        private readonly IConsoleLogger _consoleLogger;
        private readonly Helper.IModelMapper _modelMapper;
        private readonly ISignInSignOutService _signInSignOutService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IDataService _dataService;
        private readonly ILocalStorageService _localStorageService;
        /// <summary>
        /// Name filter text; each change rebuilds WBSList through the Filter setter.
        /// </summary>
        private string _filter;

        public Command<WBSTypeModel> SelectCommand { get; set; }

        public string Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
                // Reorders on every change, including a change to empty, which shows all items
                // again.
                OrderWBSList();
            }
        }


        /// <summary>
        /// True only while GetWBSList awaits and maps the data; reset in its finally block.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private bool _isBusy = false;
        /// <summary>
        /// Master list of active WBS entries. WBSList holds a filtered, ordered copy of these same
        /// objects, so selection flags set here show in the bound list.
        /// </summary>
        private List<WBSTypeModel> _WBSData = new List<WBSTypeModel>();

        public ObservableRangeCollection<WBSTypeModel> WBSList { get; set; } = new ObservableRangeCollection<WBSTypeModel>();

        public WorkBreakStructurePageViewModel(INavigationService navigationService,
                                               IPageDialogService pageDialogService,
                                               IDynamicAlertService dynamicAlertService,
                                               IConsoleLogger consoleLogger,
                                               Helper.IModelMapper modelMapper,
                                               ISignInSignOutService signInSignOutService,
                                               IAppSettingsService appSettingsService,
                                               IDataService dataService,
                                               ILocalStorageService localStorageService)
        {
            // Base setup with the navigation, dialog and alert services.
            Init(navigationService, pageDialogService, dynamicAlertService);
            _consoleLogger = consoleLogger;
            _modelMapper = modelMapper;
            _signInSignOutService = signInSignOutService;
            _appSettingsService = appSettingsService;
            _dataService = dataService;
            _localStorageService = localStorageService;
            SelectCommand = new Command<WBSTypeModel>(item => OnSelectCommand(item));

            // Header, colours and titles are set once in the constructor from app settings and the
            // current sign-in or sign-out mode.
            NavTitle = _appSettingsService.HeaderTitle;
            Title = _signInSignOutService.IsSignInItem ? "Welcome" : "Good Bye";
            SubTitle = _signInSignOutService.IsSignInItem ? "Sign In - Work Break Structure" : "Sign Out - Work Break Structure";
            TitleIcon = _appSettingsService.HeaderIcon;
            GradientStartColor = _appSettingsService.StartGradientColor;
            GradientEndColor = _appSettingsService.EndGradientColor;
        }

        public override void NextClicked()
        {
            // Continues only when the base check passes, Next is enabled and an item is actually
            // selected.
            if (ShouldContinue())
            {
                if (IsNextButtonEnable)
                {
                    var selectedWbs = _WBSData.FirstOrDefault(x => x.IsSelected);
                    if (selectedWbs != null)
                    {
                        // This Id is what the rest of the sign-in/out flow uses as the chosen WBS.
                        _signInSignOutService.TimeLogsLocationWBSId = selectedWbs.Id;
                        var userGuid = _signInSignOutService.UserGuid;
                        var userDefaults = _localStorageService.GetUserWBSDefaults();
                        // Defaults are matched by the user's GUID, compared as a string.
                        var userDefault = userDefaults.FirstOrDefault(x => x.UniqueUserId == userGuid.ToString());

                        //Remove any models which exist
                        if (userDefault != null)
                        {
                            // Removes the user's previous entry so the new one replaces it rather
                            // than sitting beside it; the whole list is then written back.
                            userDefaults.Remove(userDefault);
                        }

                        //Add new model which is currently being used
                        userDefaults.Add(new UserWBSDefaultModel()
                        {
                            UniqueUserId = userGuid.ToString(),
                            WBSId = selectedWbs.Id
                        });

                        _localStorageService.SetUserWBSDefaults(userDefaults);
                        GoToNext();
                    }
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reloads the list each time the page is navigated to.
            GetWBSList();
        }
        
        private void OnSelectCommand(WBSTypeModel model)
        {
            // Clears any current selection first, so only one item is selected at a time.
            DeselectSelectedItems();
            
            // Looks the item up by Id in the master list, so selection acts on the stored object
            // even if the tapped model is a different instance.
            var itemToSelect = _WBSData.FirstOrDefault(x => x.Id == model.Id);
            if (itemToSelect != null)
                itemToSelect.IsSelected = itemToSelect.Id == model.Id;
            IsNextEnabled();
        }

        private void DeselectSelectedItems()
        {
            var selected = _WBSData.Where(x => x.IsSelected);
            if (selected.Any())
            {
                foreach (var item in selected)
                {
                    // Flipping a selected item's flag clears it.
                    item.IsSelected = !item.IsSelected;
                }
            }
        }

        private void IsNextEnabled()
        {
            // Next is enabled exactly when some item in the master list is selected.
            IsNextButtonEnable = _WBSData.Any(x => x.IsSelected);
        }

        private async void GetWBSList()
        {
            try
            {
                // Activity Indicator for loading data at page beginning
                StartLoading(true);

                IsBusy = true;
                var types = await _dataService.GetWBSTypes();

                // A null or empty result shows an error and leaves the current list as it is.
                if (types == null || !types.Any())
                {
                    ErrorMessage("No WBS types found");
                }
                else
                {
                    var userGuid = _signInSignOutService.UserGuid;
                    var userDefaults = _localStorageService.GetUserWBSDefaults();
                    var userDefault = userDefaults.FirstOrDefault(x => x.UniqueUserId == userGuid.ToString());

                    // Cleared before refilling so repeated loads do not duplicate entries.
                    _WBSData.Clear();
                    types.ForEach(x =>
                    {
                        // Inactive types are left out. Each active type is mapped to a model and
                        // pre-selected if its Id matches the user's saved default.
                        if (x.IsActive)
                        {
                            var modelType = _modelMapper.MapModel(x);
                            modelType.IsSelected = userDefault != null && userDefault.WBSId == modelType.Id;
                            _WBSData.Add(modelType);
                        }
                    });
                    OrderWBSList();
                }

                // Activity Indicator close .. Data Loading comes to end at this point
                StartLoading(false);

            }
            catch (Exception ex)
            {
                // Logs the stack trace and shows a load error in place of the list.
                _consoleLogger.WriteLine(ex.StackTrace);
                ErrorMessage("Unable to load WBS types");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OrderWBSList()
        {
            WBSList.Clear();
            // Selected items sort first, then by name. With a filter, names match
            // case-insensitively by substring, and the selected item stays even when it does not
            // match. For example, filter "pi" over "Piling" and a selected "Roads" gives Roads,
            // then Piling.
            var orderedWbs = string.IsNullOrEmpty(_filter)
                                        ? _WBSData.OrderByDescending(x => x.IsSelected).ThenBy(x => x.Name)
                                        : _WBSData.Where(x => x.Name.ToLower().Contains(_filter.ToLower()) || x.IsSelected).OrderByDescending(x => x.IsSelected).ThenBy(x => x.Name);

            // Adds all items in one range operation rather than one at a time.
            WBSList.AddRange(orderedWbs, NotifyCollectionChangedAction.Add);
            // Recomputed after each rebuild so the Next button follows the current selection.
            IsNextEnabled();
        }

        private async void GoToNext()
        {
            // Facial recognition, when enabled in app settings, takes precedence. Otherwise the
            // camera page opens with the Page parameter matching the current mode.
            string nextPage = AppSettingsRepository.GetInstance().IsFacialRecognition ? "FaceRecognitionSignInOutPage" :
                              _signInSignOutService.IsSignInItem ? "SignInOutCameraPage?Page=Sign in" : "SignInOutCameraPage?Page=Sign out";
            await _navigationService.NavigateAsync(nextPage); 
        }
    }
}
