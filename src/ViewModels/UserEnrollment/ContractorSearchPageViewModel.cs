/*
 * Runs the employer step of a user-enrolment flow: it loads the supplier list from the local
 * database, filters it as the user types, and lets the user pick an existing contractor or add a
 * new one. Edits to SearchText go through a throttled Rx pipeline on PropertyChanged that rebuilds
 * the shown list on the main thread. The current pick is kept in _oldSelectedItem, and the Next
 * button's text (Next, Save or Add) also acts as a mode flag that NextClicked reads. Wizard state
 * is shared through the UserEnrolmentRepository singleton: step counter, supplier id and name, and
 * edit mode.
 */
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Syrovex.ViewModels.UserEnrollment
{
    public class ContractorSearchPageViewModel : CommonViewModel
    {
        /// <summary>
        /// Filled with the repository's current and total steps, e.g. step 3 of 5 gives "Step 3 of
        /// 5 - Employer".
        /// </summary>
        private const string SUB_TITLE_FORMAT = "Step {0} of {1} - Employer";

        private const string SAVE_TXT = "Save";

        private const string NEXT_TXT = "Next";

        private const string ADD_TXT = "Add";

        private UserEnrolmentRepository _userRepository;

        /// <summary>
        /// The full supplier list loaded in OnNavigatedTo; GetSupplierModels filters this list and
        /// returns an empty result while it is null.
        /// </summary>
        public List<SupplierModel> _savedContractorSearchList;

        private string _searchText = "";

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The loading flags are raised only when the text really changes. That is the case
                // in which SetProperty raises PropertyChanged and the throttled search runs.
                if (!_searchText.Equals(value))
                {
                    IsDataNotReady = true;
                    IsLoading = true;
                    LoadingMessage = "";
                }
                SetProperty(ref _searchText, value);
            }
        }
        /// <summary>
        /// The selected supplier, or null. Every path that replaces the list or switches views
        /// clears its IsSelected and disables the button. UpdateUserInfo reads it as the supplier
        /// to save.
        /// </summary>
        private SupplierModel _oldSelectedItem;
        private string _newCompanyName;
        public string NewCompanyName
        {
            get => _newCompanyName;
            set => SetProperty(ref _newCompanyName, value);
        }

        private ObservableCollection<SupplierModel> _contractorSearchList;
        public ObservableCollection<SupplierModel> ContractorSearchList
        {
            get => _contractorSearchList;
            set => SetProperty(ref _contractorSearchList, value);
        }

        private bool _isAddButtonVisible = false;
        public bool IsAddButtonVisible
        {
            get => _isAddButtonVisible;
            set => SetProperty(ref _isAddButtonVisible, value);
        }
        private bool _isSearchCompanyNameViewVisible = true;
        public bool IsSearchCompanyNameViewVisible
        {
            get => _isSearchCompanyNameViewVisible;
            set => SetProperty(ref _isSearchCompanyNameViewVisible, value);
        }

        private bool _isAddCompanyNameViewVisible = false;
        public bool IsAddCompanyNameViewVisible
        {
            get => _isAddCompanyNameViewVisible;
            set => SetProperty(ref _isAddCompanyNameViewVisible, value);
        }

        public DelegateCommand AddCompanyCommand { get; set; }

        public DelegateCommand EditNewCompanyCommand { get; set; }

        public DelegateCommand<SupplierModel> ItemTappedCommand { get; set; }

        public ContractorSearchPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            _userRepository = UserEnrolmentRepository.GetInstance();
            // Incremented on every construction, whatever the mode; BackClicked decrements it only
            // outside edit mode.
            _userRepository.CurrentStep++;
            if (_userRepository.IsEditModeActive)
            {
                SubTitle = "Edit Operative Details - " + _userRepository.FirstName + " " + _userRepository.LastName;
            }
            else
            {
                SubTitle = String.Format(SUB_TITLE_FORMAT, _userRepository.CurrentStep, _userRepository.TotalSteps);
            }
            ContractorSearchList = new ObservableCollection<SupplierModel>();

            EditNewCompanyCommand = new DelegateCommand(SetEditNewCompanyNameUI);
            AddCompanyCommand = new DelegateCommand(AddCompanyClicked);
            ItemTappedCommand = new DelegateCommand<SupplierModel>(SupplierListItemTapped);
            // Set up once here; the subscription lives as long as the view model.
            RxSearchEvent();
        }

        // Add company name view will be visible with text
        private async void SetEditNewCompanyNameUI()
        {
            IsAddCompanyNameViewVisible = true;
            IsSearchCompanyNameViewVisible = false;
            // Prefills the add form with the capitalised search text, so a failed search can be
            // turned into a new company in one tap.
            NewCompanyName = CommonUtil.GetCaptilizedName(SearchText);
            NextButtonText = ADD_TXT;
            IsNextButtonEnable = true;
            // If a list item was selected, it is deselected and the button ends up disabled even
            // though its text is Add.
            if (_oldSelectedItem != null)
            {
                _oldSelectedItem.IsSelected = false;
                IsNextButtonEnable = false;
                _oldSelectedItem = null;
            }
            StartLoading(false);
        }

        // Search view will be visible with empty text
        private async void SetSearchCompanyNameUI()
        {
            IsAddCompanyNameViewVisible = false;
            IsSearchCompanyNameViewVisible = true;
            // Clearing the text starts a new search after the throttle, and an empty query
            // restores the full list.
            SearchText = "";
            NextButtonText = _userRepository.IsEditModeActive ? SAVE_TXT : NEXT_TXT;
            IsNextButtonEnable = false;
            if (_oldSelectedItem != null)
            {
                _oldSelectedItem.IsSelected = false;
                IsNextButtonEnable = false;
                _oldSelectedItem = null;
            }
            StartLoading(false);
        }

        private async void AddCompanyClicked()
        {
            // An empty name does nothing. In edit mode the supplier is inserted and saved at once.
            // Otherwise only the name is stored and the flow moves on, leaving SupplierID as it
            // was.
            if (NewCompanyName.Length > 0)
            {
                bool isConfirm = await _pageDialogService.DisplayAlertAsync("Alert", "Are you sure you wish to add new contractor " + NewCompanyName, "Yes", "No");
                if (isConfirm)
                {
                    if (_userRepository.IsEditModeActive)
                    {
                        AddNewSupplier(NewCompanyName);
                    }
                    else
                    {
                        _userRepository.SupplierName = NewCompanyName;
                        await _navigationService.NavigateAsync("OperativeTypePage");
                    }
                }
            }
            
        }

        /// <summary>
        /// If there is a selection, edit mode saves it; with Next text it is stored and the flow
        /// moves on; any other text adds a company. With no selection and Add text (set by
        /// UpdateList when results exist), the add view confirms, while the search view opens the
        /// add form. Any other case asks the user to pick.
        /// </summary>
        public override void NextClicked()
        {
            IsNextButtonEnable = false;
            if (_oldSelectedItem != null)
            {

                if (_userRepository.IsEditModeActive)
                {
                    // Not awaited, so NextClicked returns before the save and its dialogs finish.
                    UpdateUserInfo();
                }
                else
                {
                    if (NextButtonText.Equals(NEXT_TXT))
                    {
                        _userRepository.SupplierID = _oldSelectedItem.supplier_id;
                        _userRepository.SupplierName = _oldSelectedItem.supplier_name;
                        _navigationService.NavigateAsync("OperativeTypePage");
                    }
                    else
                    {
                        // Add new company button clicked mean new record in database
                        AddCompanyClicked();
                    }
                }
            }
            else if (NextButtonText.Equals(ADD_TXT))
            {
                if (IsAddCompanyNameViewVisible)
                {
                    // Add new company button clicked mean new record in database
                    AddCompanyClicked();
                }
                else
                {
                    //Edit Company name meas open the edit mode of company name by search box text
                    SetEditNewCompanyNameUI();
                }
            }
            else
            {
                IsNextButtonEnable = false;
                _pageDialogService.DisplayAlertAsync("Alert", "Please select a contractor", "Ok");
            }
        }

        /// <summary>
        /// Inserts an active supplier for the current location's client. On success it builds a
        /// selection from the row object, including the supplier_id read back after the insert, and
        /// saves it to the user. On failure the app returns to the root page.
        /// </summary>
        private async void AddNewSupplier(string supplierName)
        {
            StartLoading(true);

            SupplierTable supplierTable = new SupplierTable
            {
                client_id = AppSettingsRepository.GetInstance().LocationDetails.client_id,
                is_active = true,
                supplier_name = supplierName
            };

            bool insertSupplier = await _database.InsertData(supplierTable);


            if (insertSupplier)
            {
                _oldSelectedItem = new SupplierModel {
                    supplier_name = supplierTable.supplier_name,
                    supplier_id = supplierTable.supplier_id };
                UpdateUserInfo();
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                await _navigationService.GoBackToRootAsync();
            }

            StartLoading(false);
        }

        /// <summary>
        /// Needs _oldSelectedItem to be non-null. It writes only when the chosen id differs from
        /// the stored one, e.g. stored 4 and chosen 4 just shows "No information has been updated".
        /// On success it flags the database as changed, copies the id and name into the repository
        /// and goes back one page.
        /// </summary>
        private async Task UpdateUserInfo()
        {
            if (_userRepository.SupplierID != _oldSelectedItem.supplier_id)
            {
                bool success = await _database.UpdateSupplier(_userRepository.UserID, _oldSelectedItem.supplier_id);
                if (success)
                {
                    LocalPropertiesStorage.SaveIsDBHasChanges(true);
                    await _pageDialogService.DisplayAlertAsync("Message", "Contractor has been updated successfully.", "Ok");

                    // Setting all info in repository for next steps
                    _userRepository.SupplierID = _oldSelectedItem.supplier_id;
                    _userRepository.SupplierName = _oldSelectedItem.supplier_name;
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("Alert", "Something went wrong. Please try again later.", "Ok");
                    await _navigationService.GoBackToRootAsync();
                }
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Message", "No information has been updated.", "Ok");
            }
        }

        private void RxSearchEvent()
        {
            // Only SearchText changes pass the filter. Throttle waits for a 700 ms pause, so
            // typing "acme" quickly yields one search. Each search is wrapped as a cancellable
            // async call. Switch drops results from an older search once a newer one starts, and a
            // cancelled search returns an empty list. Results are marshalled to the main thread
            // before touching bound properties.
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "SearchText")
                .Throttle(TimeSpan.FromMilliseconds(700))
                .Select(_ => Observable.FromAsync(async (arg) =>
                {
                    ObservableCollection<SupplierModel> myList = await GetSupplierModels(SearchText).ConfigureAwait(false);
                    {
                        if (arg.IsCancellationRequested)
                        {
                            return new ObservableCollection<SupplierModel>();
                        }
                        return myList;
                    }
                }))
                .Switch()
                .Subscribe(mydata => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => UpdateList(mydata)));
        }

        /// <summary>
        /// The list is replaced, so any old selection is cleared first. Results switch the button
        /// to Add and enable it. No results show the add button and a message quoting the search
        /// text.
        /// </summary>
        private void UpdateList(ObservableCollection<SupplierModel> supplierModels)
        {
            {
                if (_oldSelectedItem != null)
                {
                    _oldSelectedItem.IsSelected = false;
                    IsNextButtonEnable = false;
                    _oldSelectedItem = null;
                }
                ContractorSearchList = supplierModels;
                if (ContractorSearchList != null && ContractorSearchList.Count > 0)
                {
                    StartLoading(false);
                    NextButtonText = ADD_TXT;
                    IsNextButtonEnable = true;
                }
                else
                {
                    IsAddButtonVisible = true;
                    String message = String.Format("We couldn’t find “{0}”.\nWould you like to add this company?", SearchText);
                    ErrorMessage(message);
                }
            }
        }
        /// <summary>
        /// Case-insensitive substring match on the trimmed query, e.g. " Ac " matches "Acme Ltd".
        /// An empty query copies the whole list. No step awaits anything, so the work runs on the
        /// calling thread before the task completes.
        /// </summary>
        private async Task<ObservableCollection<SupplierModel>> GetSupplierModels(string searchStr)
        {
            ObservableCollection<SupplierModel> suppliers = new ObservableCollection<SupplierModel>();
            if (_savedContractorSearchList == null)
            {
                return suppliers;
            }
            searchStr = searchStr.Trim().ToLower();
            if (!String.IsNullOrEmpty(searchStr))
            {
                foreach (SupplierModel item in _savedContractorSearchList)
                {
                    if (item.supplier_name.ToLower().Contains(searchStr))
                    {
                        suppliers.Add(item);
                    }
                }
            }
            else
            {
                suppliers = new ObservableCollection<SupplierModel>(_savedContractorSearchList);
            }
            return suppliers;
        }

        private void SupplierListItemTapped(SupplierModel supplierModel)
        {
            if (supplierModel != null)
            {
                if (supplierModel.IsSelected == false)
                {
                    // A negative id is treated as a direct contractor that cannot be chosen, so
                    // only a dialog is shown. Tapping an item that is already selected does
                    // nothing.
                    if (supplierModel.supplier_id < 0)
                    {
                        _pageDialogService.DisplayAlertAsync("Alert", "Sorry you can not enroll a new operator for " + supplierModel.supplier_name + ". This is a direct contractor and their employee have to be added by them. Please contact the contractor or the administrator", "Ok");
                    }
                    else
                    {
                        // Only one item stays selected; the previous one is unmarked before the
                        // new one replaces it.
                        supplierModel.IsSelected = true;
                        if (_oldSelectedItem != null)
                        {
                            _oldSelectedItem.IsSelected = false;
                        }
                        _oldSelectedItem = supplierModel;
                        IsNextButtonEnable = true;
                        NextButtonText = _userRepository.IsEditModeActive ? SAVE_TXT : NEXT_TXT;
                    }
                }
            }
        }

        public override void BackClicked()
        {
            // In the add view, Back returns to the search view instead of leaving the page.
            if (IsAddCompanyNameViewVisible)
            {
                SetSearchCompanyNameUI();
            }
            else
            {
                if (!_userRepository.IsEditModeActive)
                {
                    // Undoes the constructor's increment so the step count shown on earlier pages
                    // stays right.
                    _userRepository.CurrentStep--;
                    base.BackClicked();
                }
                else
                {
                    base.BackClicked();
                }
            }
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Emptying the list makes the next OnNavigatedTo reload suppliers from the database.
            ContractorSearchList.Clear();
            _oldSelectedItem = null;
            IsNextButtonEnable = false;
            IsAddButtonVisible = false;
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            StartLoading(true);
            if (_userRepository.IsEditModeActive)
            {
                NextButtonText = SAVE_TXT;
            }
            else
            {
                NextButtonText = NEXT_TXT;
                // Outside edit mode the stored id is reset, so no item is preselected. In edit
                // mode the stored id marks the user's current supplier.
                _userRepository.SupplierID = -1;
            }
            // Reloads only on the first visit or after OnNavigatedFrom has cleared the list.
            if (ContractorSearchList.Count == 0)
            {
                _savedContractorSearchList = await _database.GetSupplierList();
                if (_savedContractorSearchList != null && _savedContractorSearchList.Count > 0)
                {
                    foreach (SupplierModel item in _savedContractorSearchList)
                    {
                        // The current supplier is moved to the top, selected and enables Save,
                        // e.g. SupplierID 7 puts supplier 7 first. All other suppliers keep
                        // database order.
                        if (_userRepository.SupplierID != -1 && item.supplier_id == _userRepository.SupplierID)
                        {
                            item.IsSelected = true;
                            ContractorSearchList.Insert(0, item);
                            _oldSelectedItem = item;
                            IsNextButtonEnable = true;
                        }
                        else
                        {
                            ContractorSearchList.Add(item);
                        }
                    }
                }
                else
                {
                    // A null or empty list counts as a failure; the view shows this message
                    // instead of any suppliers.
                    ErrorMessage("Something went wrong. Please try again.");
                }
            }
            StartLoading(false);
        }
    }
}
