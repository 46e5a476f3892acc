/*
 * Lets an operative pick one trade from a list, either as a step of enrollment or, in edit mode,
 * to change an existing operative's trade. A shared enrollment repository singleton carries the
 * step counter, edit flag, names and chosen trade between pages. The constructor advances the
 * step, and BackClicked undoes it outside edit mode. On arrival the full list is loaded with the
 * current trade moved to the top and pre-selected, and each search or text change reloads the list
 * using the search text. Tapping a row keeps a single selection, which Next either saves to the
 * database or stores in the repository before choosing the next page.
 */
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;

namespace Syrovex.ViewModels.UserEnrollment
{
    class TradeTypePageViewModel: CommonViewModel
    {

        /// <summary>
        /// Filled with the repository's current and total step counts, so step 3 of 7 gives "Step 3
        /// of 7 - Your Trade".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Your Trade";
        UserEnrolmentRepository _userRepository;
        /// <summary>
        /// The row currently marked selected. Next reads its id and name, and tapping another row
        /// clears its flag so only one row shows as selected.
        /// </summary>
        NameIdModel _oldSelectedItem;

        private string _searchMessage = "No contractor found.";
        public string SearchMessage
        {
            get => _searchMessage;
            set => SetProperty(ref _searchMessage, value);
        }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        private string _titleText = "";
        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }

        private bool _isNoItemInList = false;
        public bool IsNoItemInList
        {
            get => _isNoItemInList;
            set => SetProperty(ref _isNoItemInList, value);
        }

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        private ObservableCollection<NameIdModel> _operativeAndTradeTypeList;
        public ObservableCollection<NameIdModel> OperativeAndTradeTypeList
        {
            get => _operativeAndTradeTypeList;
            set => SetProperty(ref _operativeAndTradeTypeList, value);
        }


        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand TextChangedCommand { get; set; }
        public DelegateCommand AddButtonCommand { get; set; }
        public DelegateCommand<NameIdModel> ItemTappedCommand { get; set; }

        public TradeTypePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            TitleText = "What is your trade?";
            Initialize(navigationService, pageDialogService);

            _userRepository = UserEnrolmentRepository.GetInstance();
            // Each construction advances the shared step counter so the subtitle below shows this
            // page's number.
            _userRepository.CurrentStep++;
            if (_userRepository.IsEditModeActive)
            {
                SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
            }
            else
            {
                SubTitle = string.Format(SUB_TITLE_FORMAT, _userRepository.CurrentStep, _userRepository.TotalSteps);
            }

            OperativeAndTradeTypeList = new ObservableCollection<NameIdModel>();
            // Search and every text edit run the same reload, so typing filters the list without
            // pressing search.
            SearchCommand = new DelegateCommand(TextChanged);
            TextChangedCommand = new DelegateCommand(TextChanged);
            ItemTappedCommand = new DelegateCommand<NameIdModel>(TradeTypeListItemTapped);
        }

     

        public async override void NextClicked()
        {
            // Disabled first so a second tap cannot start another save or navigation while the
            // awaits below are still running.
            IsNextButtonEnable = false;
            if (_userRepository.IsEditModeActive)
            {
                UpdateUserInfo();
            }
            else
            {
                // Outside edit mode nothing is written to the database here; the chosen trade is
                // only stored in the shared repository before moving on.
                _userRepository.TradeID = _oldSelectedItem.id;
                _userRepository.TradeName = _oldSelectedItem.name;

                // The next page depends on the device and settings: a fingerprint sensor wins,
                // then facial recognition, else a plain photo. Only the fingerprint branch
                // advances the step counter before navigating.
                if (LocalPropertiesStorage.GetIsSensorPresent())
                {
                    UserEnrolmentRepository.GetInstance().CurrentStep++;
                    await _navigationService.NavigateAsync("FingerprintCaptureGuidePage");
                }
                else if (AppSettingsRepository.GetInstance().IsFacialRecognition)
                {
                    await _navigationService.NavigateAsync("FaceTemplatePage");
                }
                else
                {
                    await _navigationService.NavigateAsync("PhotoCapturePage");
                }
            }
        }

        private async void UpdateUserInfo()
        {
            // Comparing with the stored trade skips the database write when the same trade is
            // chosen again; the user gets a message and stays on this page.
            if (_userRepository.TradeID != _oldSelectedItem.id)
            {
                bool success = await _database.UpdateTradeType(_userRepository.UserID, _oldSelectedItem.id);
                if (success)
                {
                    // The repository's trade is replaced only after the database accepted the
                    // update, so a rejected change leaves the old trade in place.
                    LocalPropertiesStorage.SaveIsDBHasChanges(true);
                    await _pageDialogService.DisplayAlertAsync("Message", "Operative Trade Type has been updated successfully.", "Ok");

                    _userRepository.TradeID = _oldSelectedItem.id;
                    _userRepository.TradeName = _oldSelectedItem.name;
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                    // On failure the user is sent back to the root page rather than the previous
                    // one.
                    await _navigationService.GoBackToRootAsync();
                }
            } else
            {
                await _pageDialogService.DisplayAlertAsync("Message", "No information has been updated.", "Ok");
            }
        }

        private async void TextChanged()
        {
            StartLoading();
            // The result replaces the whole bound collection rather than updating it in place, and
            // an empty or null result shows "No data found".
            OperativeAndTradeTypeList = await _database.GetOperativeTradeTypeList(SearchText);
            if (OperativeAndTradeTypeList != null && OperativeAndTradeTypeList.Count > 0)
            {
                StartLoading(false);
            } else
            {
                ErrorMessage("No data found");
            }
        }

        private void TradeTypeListItemTapped(NameIdModel model)
        {
            if (model != null)
            {
                // Tapping the already selected row does nothing, so a row cannot be deselected by
                // tapping it; selection only moves to another row, clearing the old row's flag.
                if (!model.IsSelected)
                {
                    model.IsSelected = true;

                    if (_oldSelectedItem != null)
                    {
                        _oldSelectedItem.IsSelected = false;
                    }

                    _oldSelectedItem = model;
                    IsNextButtonEnable = true;
                }
            }
        }

  

    

        public override void BackClicked()
        {
            if (!_userRepository.IsEditModeActive)
            {
                // Undone only outside edit mode, where the step counter drives the subtitle.
                _userRepository.CurrentStep--;
            }
            base.BackClicked();
        }
        

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                StartLoading(true);
                OperativeAndTradeTypeList = new ObservableCollection<NameIdModel>();

                ObservableCollection<NameIdModel> savedOperativeAndTradeTypeList = await _database.GetOperativeTradeTypeList(null);


                if (savedOperativeAndTradeTypeList != null || savedOperativeAndTradeTypeList.Count > 0)
                {
                   
                    foreach (NameIdModel item in savedOperativeAndTradeTypeList)
                    {
                        // The row matching the stored TradeID is flagged, put at index 0 and
                        // remembered, so the current trade shows first and Next is enabled at
                        // once; with stored id 4 and items 1 to 5, the list becomes 4, 1, 2, 3, 5.
                        if (item.id == _userRepository.TradeID)
                        {
                            item.IsSelected = true;
                            OperativeAndTradeTypeList.Insert(0, item);
                            _oldSelectedItem = item;
                            IsNextButtonEnable = true;
                        } else
                        {
                            OperativeAndTradeTypeList.Add(item);
                        }
                    }
                }
                else
                {
                    ErrorMessage("Something went wrong. Please try again.");
                }

                // One button serves both modes, matching the two branches of NextClicked.
                ButtonText = _userRepository.IsEditModeActive ? "Save" : "Next";
                StartLoading(false);
            }
            catch (NullReferenceException ne)
            {
                ErrorMessage("Something went wrong. Please try again.");
            }
            catch (Exception e)
            {
                ErrorMessage("Something went wrong. Please try again.");
            }
        }
    }
}
