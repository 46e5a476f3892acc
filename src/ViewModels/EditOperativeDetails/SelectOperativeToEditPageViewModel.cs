/*
 * Lets the user search for operatives and pick one to edit. A change to SearchText sets the
 * loading flags, and an Rx pipeline runs a database query 700 ms after the last change. Switch
 * discards the results of superseded queries, and the list is updated on the main thread. Picking
 * an operative stores it in the enrolment repository singleton and loads its finger positions into
 * the capture service when a sensor is present. It then turns on edit mode and navigates to
 * OptionsToEditPage.
 */
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Services.Fingerprint;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrovex.ViewModels.EditOperativeDetails
{
    class SelectOperativeToEditPageViewModel : CommonViewModel
    {
        private UserEnrolmentRepository _userRepository;
        private IFingerprintCaptureService _fingerprintCaptureService;

        //search
        private string _searchText = "";

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // The loading state changes only when the value actually differs, so setting the
                // same text again does not show the spinner.
                if (!_searchText.Equals(value))
                {
                    IsDataNotReady = true;
                    IsLoading = true;
                    LoadingMessage = "";
                }
                SetProperty(ref _searchText, value);
            }
        }

        private ObservableCollection<OperativeDetailModel> _operativeSearchList;
        public ObservableCollection<OperativeDetailModel> OperativeSearchList
        {             
            get => _operativeSearchList;             
            set => SetProperty(ref _operativeSearchList, value);
        }

        public DelegateCommand SearchCommand { get; set; }
        public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }
        public DelegateCommand<OperativeDetailModel> ItemTappedCommand { get; set; }

        public SelectOperativeToEditPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IFingerprintCaptureService fingerprintCaptureService)
        {
            Initialize(navigationService, pageDialogService);

            _fingerprintCaptureService = fingerprintCaptureService;
            SubTitle = "Edit Operative Details";

            _userRepository = UserEnrolmentRepository.GetInstance();

            OperativeSearchList = new ObservableCollection<OperativeDetailModel>();

            //Commands
            SearchCommand = new DelegateCommand(SearchClicked);
            UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);

            RxSearchEvent();

            ErrorMessage("Search operatives by name, id, mobile\nor contractor.");


        }

        void RxSearchEvent()
        {
            // Listens for this object's own PropertyChanged events for SearchText, and waits for
            // 700 ms without further changes before querying.
            Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventArgs>(this, nameof(PropertyChanged))
                .Where(x => x.EventArgs.PropertyName == nameof(SearchText))
                .Throttle(TimeSpan.FromMilliseconds(700))//resolving inputkeys delay issue
                .Select(_ => Observable.FromAsync(async arg =>
                  {
                      ObservableCollection<OperativeDetailModel> myList = await GetOperativeDetailModels(SearchText).ConfigureAwait(false);
                      // FromAsync cancels this token once Switch moves to a newer query; the empty
                      // list then goes nowhere, because Switch no longer listens to this one.
                      if (arg.IsCancellationRequested)
                          return new ObservableCollection<OperativeDetailModel>();
                      return myList;
                  }))
                .Switch()
                .Subscribe(mydata => Device.BeginInvokeOnMainThread(() => UpdateList(mydata)));
        }
        private async Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
        {
            ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();

            // Text made only of whitespace becomes empty and returns an empty list without
            // querying the database.
            searchStr = searchStr.Trim();
            if (!string.IsNullOrEmpty(searchStr))
            {
                operatives = await _database.FindOperatives(searchStr, false, true);
            }

            return operatives;
        }

        private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
        {
            OperativeSearchList = operativeDetailModels;

            // StartLoadingPage(false) is called only when results exist; the empty case goes
            // through ErrorMessage instead.
            if (OperativeSearchList.Count > 0)//if atleast 1 record is found
            {                
                StartLoadingPage(false);
            }
            else
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    ErrorMessage("No operatives found");
                }
                else
                {
                    ErrorMessage("Search operatives by name, id, mobile\nor contractor.");
                }
            }
        }

        /// <summary>
        /// Runs the query at once, bypassing the 700 ms throttle; the Rx pipeline may still deliver
        /// its own result for the same text later.
        /// </summary>
        public async void SearchClicked()
        {
            UpdateList(await GetOperativeDetailModels(SearchText));
        }

        public void OnOperativeSelected(OperativeDetailModel itemModel)
        {
            // The repository holds the selected operative for the pages opened next.
            _userRepository.SetData(itemModel);

            if (LocalPropertiesStorage.GetIsSensorPresent())
            {
                // async void, so the navigation below does not wait for the fingerprint data to
                // finish loading.
                GetFingerprintInfo(itemModel);                
            }

            _userRepository.IsEditModeActive = true;
            // Clearing the text also fires the Rx pipeline, which later replaces the list with an
            // empty result and shows the search hint.
            SearchText = "";
            _navigationService.NavigateAsync("OptionsToEditPage");
        }

        private async void GetFingerprintInfo(OperativeDetailModel itemModel)
        {
            //Get Fingers from the database
            if (itemModel.TokenCount > 0)
            {
                // Loads only when the operative has tokens; one query returns every fingerprint
                // token of that user.
                List<TableUserTokens> tableUserTokensList = await _database.GetTblUserTokens(itemModel.user_id, (int)DonTokenTypeName.Fingerprint);//get both fingerprints in 1 call
                for (int i = 0; i < tableUserTokensList.Count; i++)
                {
                    // Token numbers are offset by 21: a token_number of 23 maps to index 2 and
                    // passes when TOTAL_FINGER_LIST has more than 2 entries.
                    if (Constants.TOTAL_FINGER_LIST.Length > tableUserTokensList[i].token_number - 21)//range check                    
                    {
                        // The first row supplies position 1 and the template revision, the second
                        // supplies position 2, and any further rows are checked but not used.
                        if (i == 0)
                        {
                            _fingerprintCaptureService.SetFingerPosition1(tableUserTokensList[i].token_number - 21);
                            _fingerprintCaptureService.SetFingerprintTemplateRevisionNumber(tableUserTokensList[i].revision_no);
                        }
                        if (i == 1)
                        {
                            _fingerprintCaptureService.SetFingerPosition2(tableUserTokensList[i].token_number - 21);
                        }
                    }
                    else
                    {
                        LocalPropertiesStorage.WriteInLocalLog("SelectOperativeToEditPageViewModel -> GetFingerprintInfo -> Wrong token number");
                    }
                }  
            }
        }
    }
}
