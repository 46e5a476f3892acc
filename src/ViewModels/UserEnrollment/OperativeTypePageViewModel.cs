/*
 * View model for an enrollment step where the user picks one operative type from a list read
 * through _database. The constructor advances the shared UserEnrolmentRepository step counter and
 * builds the subtitle. OnNavigatedTo loads the full list and preselects the repository's current
 * type. Taps keep a single selection in _oldSelectedItem. NextClicked either stores that choice in
 * the repository and moves on to TradeTypePage, or, in edit mode, writes it to the database.
 * BackClicked undoes the step increment when not editing.
 */
using System;
using System.Collections.ObjectModel;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Syrovex.ViewModels.UserEnrollment
{
    class OperativeTypePageViewModel : CommonViewModel
    {
        #region Properties and Commands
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

        private bool _isNoItemInList;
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
        #endregion

        private UserEnrolmentRepository _userRepository;
        private readonly string SUB_TITLE_FORMAT = "Step {0} of {1} - Operative Type";

        /// <summary>
        /// The one selected item. It is set only by the tap handler and by OnNavigatedTo, which are
        /// also the only places that enable Next. NextClicked and UpdateUserInfo read its id and
        /// name.
        /// </summary>
        private NameIdModel _oldSelectedItem;
        public OperativeTypePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            TitleText = "What type of operative are you?";
            Initialize(navigationService, pageDialogService);

            _userRepository = UserEnrolmentRepository.GetInstance();

            // Runs every time this view model is built, edit mode included. BackClicked decrements
            // it only outside edit mode. Example: CurrentStep 1 and TotalSteps 5 give "Step 2 of 5
            // - Operative Type".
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
            SearchCommand = new DelegateCommand(TextChanged);
            TextChangedCommand = new DelegateCommand(TextChanged);
            ItemTappedCommand = new DelegateCommand<NameIdModel>(OperativeTypeListItemTapped);
        }

        public override void NextClicked()
        {
            // Next is switched off before either path runs. Nothing in this class switches it back
            // on after an edit.
            IsNextButtonEnable = false;
            if (_userRepository.IsEditModeActive)
            {
                UpdateUserInfo();
            }
            else
            {
                // In enrollment mode the choice is only kept in the repository for later steps;
                // nothing is written to the database here.
                _userRepository.UserTypeID = _oldSelectedItem.id;
                _userRepository.UserTypeName = _oldSelectedItem.name;

                _navigationService.NavigateAsync("TradeTypePage");
            }
        }

        private async void UpdateUserInfo()
        {
            // The database is written only when the chosen id differs from the stored one.
            // Otherwise a message is shown and the page stays open.
            if (_userRepository.UserTypeID != _oldSelectedItem.id)
            {
                bool success = await _database.UpdateUserType(_userRepository.UserID, _oldSelectedItem.id);
                if (success == true)
                {
                    // Records locally that the database now differs.
                    LocalPropertiesStorage.SaveIsDBHasChanges(true);
                    await _pageDialogService.DisplayAlertAsync("Message",
                    "Operative Type has been updated successfully.", "Ok");

                    // The repository is updated only after the database call reports success, so
                    // it keeps the old type on failure.
                    _userRepository.UserTypeID = _oldSelectedItem.id;
                    _userRepository.UserTypeName = _oldSelectedItem.name;

                    await _navigationService.GoBackAsync();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                    // A failed update returns to the navigation root rather than to the previous
                    // page.
                    await _navigationService.GoBackToRootAsync();
                }
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Message", "No information has been updated.", "Ok");
            }

        }

        /// <summary>
        /// Used by both SearchCommand and TextChangedCommand. It replaces the whole collection with
        /// the result of querying SearchText, without the move-to-top ordering that OnNavigatedTo
        /// applies. A null or empty result shows "No data found".
        /// </summary>
        private async void TextChanged()
        {
            StartLoading(false);
            OperativeAndTradeTypeList = await _database.GetOperativeTypeList(SearchText);

            if (OperativeAndTradeTypeList != null && OperativeAndTradeTypeList.Count > 0)
            {
                StartLoading(false);
            }
            else
            {
                ErrorMessage("No data found");
            }
        }

        /// <summary>
        /// Null taps are ignored. A tap on the already selected item is also ignored, so an item
        /// cannot be deselected. Otherwise the new item is marked, the previous one is cleared, and
        /// Next is enabled.
        /// </summary>
        private void OperativeTypeListItemTapped(NameIdModel model)
        {
            if (model != null)
            {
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
                _userRepository.CurrentStep--;
            }

            base.BackClicked();
        }

        /// <summary>
        /// Loads the unfiltered list by passing null as the search text. The item whose id matches
        /// the repository's UserTypeID is moved to index 0 and preselected, and the rest keep their
        /// order. Example: A(1), B(2), C(3) with UserTypeID 2 become B, A, C. With no match,
        /// nothing is selected.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                StartLoading(true);
                OperativeAndTradeTypeList = new ObservableCollection<NameIdModel>();
                ObservableCollection<NameIdModel> savedOperativeAndTradeTypeList = await _database.GetOperativeTypeList(null);

                if (savedOperativeAndTradeTypeList != null && savedOperativeAndTradeTypeList.Count > 0)
                {
                    foreach (var item in savedOperativeAndTradeTypeList)
                    {
                        if (item.id == _userRepository.UserTypeID)
                        {
                            item.IsSelected = true;
                            OperativeAndTradeTypeList.Insert(0, item);
                            _oldSelectedItem = item;
                            IsNextButtonEnable = true;
                        }
                        else
                        {
                            OperativeAndTradeTypeList.Add(item);
                        }
                    }
                }
                else
                {
                    ErrorMessage("Something went wrong. Please try again.");
                }

                // The same Next action saves in edit mode, so only its label changes.
                ButtonText = _userRepository.IsEditModeActive ? "Save" : "Next";
                StartLoading(false);
            }
            catch (NullReferenceException)
            {
                ErrorMessage("Something went wrong. Please try again.");
            }
            catch (Exception)
            {
                ErrorMessage("Something went wrong. Please try again.");
            }
        }
    }

}
