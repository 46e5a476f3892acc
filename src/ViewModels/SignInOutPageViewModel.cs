/*
 * Lets an operative pick their own name from a searchable list to sign in or out, then routes them
 * to PIN entry or identification. Initialize reads the "Page" parameter into _isSignInPage. That
 * flag then decides which database query runs, whether the full list is preloaded on arrival and
 * which PIN page opens. Typing into SearchText feeds an Rx pipeline, set up in the constructor,
 * that debounces the input, runs the query and hands the result to UpdateList on the main thread.
 * The chosen operative reaches the next page through SignInSignOutRepository rather than through
 * navigation parameters.
 */
using Syrovex.Models;
using Syrovex.Utils;
using Prism.AppModel;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class SignInOutPageViewModel : CommonViewModel, IInitialize
    {
        #region -------------- Private Data Member --------------

        /// <summary>
        /// True when the page was opened for signing in; false otherwise, including when no "Page"
        /// parameter was passed.
        /// </summary>
        private bool _isSignInPage;
        private ObservableCollection<OperativeDetailModel> _signInOutItemList;
        /// <summary>
        /// Starts as an empty string so the Equals call in the SearchText setter has a non-null
        /// receiver on the first change.
        /// </summary>
        private string _searchedText = "";
        #endregion


        #region -------------- Public Properties  --------------

        public string SearchText
        {
            get => _searchedText;
            set
            {
                // Loading state is raised only on a real change, and before SetProperty fires
                // PropertyChanged, so the spinner already shows while the throttled search waits;
                // UpdateList clears it when results arrive.
                if (!_searchedText.Equals(value))
                {
                    IsDataNotReady = true;
                    IsLoading = true;
                    LoadingMessage = "";
                }

                SetProperty(ref _searchedText, value);
            }
        }

        /// <summary>
        /// Each search replaces this collection as a whole rather than editing it in place, so
        /// bindings see a new collection through SetProperty.
        /// </summary>
        public ObservableCollection<OperativeDetailModel> SignInOutItemList
        {
            get => _signInOutItemList;
            set => SetProperty(ref _signInOutItemList, value);
        }
        #endregion


        #region -------------- Public Commands --------------

        public Command<OperativeDetailModel> UserListItemTappedCommand { get; set; }
        #endregion


        #region --------------Constructor ------------------

        public SignInOutPageViewModel(INavigationService navigationService,IPageDialogService pageDialogService)
        {
            Initialize(navigationService, pageDialogService);
            HeaderText = "What is your name?";
            SignInOutItemList = new ObservableCollection<OperativeDetailModel>();
            UserListItemTappedCommand = new Command<OperativeDetailModel>(OnOperativeSelected);
            // Subscribes the search pipeline once per view model; it listens to this object's own
            // PropertyChanged events.
            RxSearchEvent();
        }
        #endregion

        #region >---------------- Common Footer Area Starts - Cancel Click Handler ---------------------

        public override void CancelClicked()
        {
            AppCenterLogging.LogEvent("SignInOutPage -> CancelClicked");
            // Returns to the root page without awaiting the navigation.
            _navigationService.GoBackToRootAsync();
        }

        #endregion > Common Footer Area Finished   Cancel Click Handler ---------------------


        #region ---------------- Setting Data to UI --------------------

        /// <summary>
        /// When the sign-out page opens, loads the whole sign-out list with an empty filter, before
        /// anything is typed.
        /// </summary>
        private async void SetUserLogOutList()
        {
            StartLoading();
            SignInOutItemList = await _database.GetManualSignOutList("",false);
            if (SignInOutItemList.Count > 0)
            {
                StartLoading(false);
            }
            else
            {
                ErrorMessage("No operatives found");
            }
        }

        #endregion


        #region -------------- UI event handler - Search Event Listener   -------------

        /// <summary>
        /// Registering the User Search  Event.
        /// </summary>
        private void RxSearchEvent()
        {
            // Only SearchText changes pass the filter. Throttle emits a change only after 700 ms
            // with no newer one, so typing "ab" then "abc" within that time runs a single query
            // for "abc". Switch drops an older query's result once a newer query starts, so a slow
            // earlier search cannot overwrite a later one.
            Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "SearchText")
                .Throttle(TimeSpan.FromMilliseconds(700))
                .Select((_) => Observable.FromAsync(async (arg) =>
                {
                    var myList = await GetOperativeDetailModels(SearchText).ConfigureAwait(false);
                    // If the inner query was cancelled, an empty collection is returned instead of
                    // the fetched list.
                    return arg.IsCancellationRequested ? new ObservableCollection<OperativeDetailModel>() : myList;
                }))
                .Switch()
                .Subscribe((mydata) => Device.BeginInvokeOnMainThread(() => UpdateList(mydata)));
        }

        /// <summary>
        /// On the sign-in page, an empty search returns an empty collection without querying, so
        /// nothing is listed until the user types. On the sign-out page, an empty string is passed
        /// through and matches the full list loaded on arrival.
        /// </summary>
        private async Task<ObservableCollection<OperativeDetailModel>> GetOperativeDetailModels(string searchStr)
        {

            ObservableCollection<OperativeDetailModel> operatives = new ObservableCollection<OperativeDetailModel>();

            if (_isSignInPage)
            {
                if (!string.IsNullOrEmpty(searchStr))
                    operatives = await _database.GetManualSignInList(searchStr, false);
            }
            else
                operatives = await _database.GetManualSignOutList(searchStr, false);
            return operatives;
        }
        private void UpdateList(ObservableCollection<OperativeDetailModel> operativeDetailModels)
        {
            SignInOutItemList = operativeDetailModels;
            if (SignInOutItemList.Count > 0)
            {
                StartLoading(false);
            }
            else
            {
                // An empty result with search text means nothing matched; with no text, the user
                // is prompted to search.
                if (!string.IsNullOrEmpty(SearchText))
                {
                    ErrorMessage("No operatives found");
                }
                else
                {
                    ErrorMessage("Search operatives by name or id");
                }
                
            }
        }
        #endregion
        #region ---------------Prism Page Life Cycle Event ------------------
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only the sign-out page preloads its list; the sign-in page waits for input. This
            // relies on Initialize having already set _isSignInPage.
            if (!_isSignInPage)
                SetUserLogOutList();
        }

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                var page = parameters["Page"]?.ToString();
                if (page != null)
                {
                    // Only the exact text "Sign in" selects sign-in mode, and any other non-null
                    // value selects sign-out. A null value leaves both the flag and SubTitle
                    // unchanged.
                    if ("Sign in".Equals(page))
                    {
                        _isSignInPage = true;
                        SubTitle = "Sign in - Your Name";
                    }
                    else
                    {
                        _isSignInPage = false;
                        SubTitle = "Sign out - Your Name";
                    }
                }
                // Shown in both modes as the starting prompt until a search returns results.
                ErrorMessage("Search operatives by name or id");
            }
            catch (NullReferenceException ne)
            {
                AppCenterLogging.LogCrash(ne);
            }
            catch (Exception e)
            {
                AppCenterLogging.LogCrash(e);
            }
        }

        #endregion

        /// <summary>
        /// On User item tapped.
        /// </summary>
        /// <param name="itemModel"></param>
        public async void OnOperativeSelected(OperativeDetailModel itemModel)
        {
                // A supplier_id of -1 or below is treated as a failed lookup of the operative's
                // details.
                if (itemModel.supplier_id > -1)
                {
                    // Stores the tapped operative in the shared repository for the following page
                    // to read.
                    SignInSignOutRepository.GetInstance().SetData(itemModel);
                    
                    // Operatives with a PIN go to PIN entry, with the Page parameter carrying the
                    // current mode; operatives without one go to IdentificationPage.
                    if (!string.IsNullOrEmpty(itemModel.Pin))
                    {
                        if (_isSignInPage)
                        {
                            await _navigationService.NavigateAsync("PinNumberInputPage?Page=Sign in");
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("PinNumberInputPage?Page=Sign out");
                        }
                        
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("IdentificationPage");
                        return;
                        
                    }
                }
                else
                {
                    // Records the failing user and supplier ids in the local log, alerts the user
                    // and returns to the root page.
                    LocalPropertiesStorage.WriteInLocalLog("PIN: Error in getting User info userId=" +
                                                           itemModel.user_id +
                                                           " supplierId=" +
                                                           itemModel.supplier_id);
                    await _pageDialogService.DisplayAlertAsync("Alert",
                         "Error Retrieving User Information. Please try again",
                        "OK");

                    await _navigationService.GoBackToRootAsync();
                    return;
                }

        }



    }
}
