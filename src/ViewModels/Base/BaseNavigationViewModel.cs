/*
 * Base for paged flows: it carries shared display data (header, user, company, captured image,
 * location) and three bindable commands for next, back and cancel. Each command is created lazily
 * once and can run only when its button is visible, enabled and the model is not busy. It
 * re-checks this whenever any of those properties changes. Each handler sets IsBusy around a
 * virtual Clicked hook that derived classes override. By default, next only logs, back navigates
 * back, and cancel asks for confirmation and then navigates to the root.
 */
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Syrovex.ViewModels.Base
{
    //Developed for Sign In, Sign out, register, edit details - with data transfer between the pages
    public abstract class BaseNavigationViewModel : BaseViewModel
    {
        //properties
        private string _headerText;// property backing variable

        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        private string _username;
        public string UserName
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        private int _userId;
        public int UserId
        {
            get => _userId;
            set => SetProperty(ref _userId, value);
        }


        private string _companyName;
        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        private byte[] _captureImage;
        public byte[] CaptureImage
        {
            get => _captureImage;
            set => SetProperty(ref _captureImage, value);
        }

        private string _locationName;
        public string LocationName
        {
            get => _locationName;
            set => SetProperty(ref _locationName, value);
        }

        /// <summary>
        /// Android gets 85; every other platform gets 100.
        /// </summary>
        public int ProfileImageSize
        {
            get
            {
                if (IsAndroid)//it was different for iOS for checking if it needed bigger
                {
                    return 85;
                    
                }

                return 100;              
            }
        }


        //Constructor
        protected BaseNavigationViewModel(INavigationService navigationService, ILocalLogsService localLogsService = null, IPageDialogService pageDialogService = null, IDynamicAlertService dynamicAlert = null, IAppSettingsService appSettingsService = null, int keyboardHeightOffSet = 0) : base(navigationService, localLogsService, pageDialogService, dynamicAlert, appSettingsService, keyboardHeightOffSet)
        {
        }

        #region NextButton
        //Next Button
        private bool _isNextButtonEnabled = true;
        private bool _isNextButtonVisible = true;

        ICommand _nextButtonCommand;
        /// <summary>
        /// ObservesProperty raises CanExecuteChanged when any listed property changes, so setting
        /// IsBusy in the handler disables the command while it runs and blocks repeated taps.
        /// </summary>
        public ICommand NextButtonCommand => _nextButtonCommand ?? (_nextButtonCommand = new DelegateCommand(async () => await NextButtonHandler(), NextButtonCanExecute)
                                                    .ObservesProperty(() => IsNextButtonVisible)
                                                    .ObservesProperty(() => IsNextButtonEnabled)
                                                    .ObservesProperty(() => IsBusy));

        protected virtual bool NextButtonCanExecute()
        {
            // Derived classes can override this to add conditions, but the command re-checks it
            // only when one of the three observed properties changes.
            return IsNextButtonVisible && IsNextButtonEnabled && !IsBusy;
        }

        public bool IsNextButtonEnabled
        {
            get => _isNextButtonEnabled;
            set => SetProperty(ref _isNextButtonEnabled, value);
        }

        public bool IsNextButtonVisible
        {
            get => _isNextButtonVisible;
            set => SetProperty(ref _isNextButtonVisible, value);
        }

        /// <summary>
        /// Page-specific behaviour belongs in NextButtonClicked; overriding this handler instead
        /// replaces the IsBusy wrapping that disables all three commands.
        /// </summary>
        protected virtual async Task NextButtonHandler()
        {
            IsBusy = true;
            await NextButtonClicked();
            IsBusy = false;
        }

        /// <summary>
        /// Default only logs the page name and completes at once, with no navigation.
        /// </summary>
        protected virtual Task NextButtonClicked()
        {
            Logging.LogEvent(GetPageName());
            return Task.CompletedTask;
        }

        #endregion


        #region BackButton
        //Back Button
        private bool _isBackButtonEnabled = true;
        private bool _isBackButtonVisible = true;

        ICommand _backButtonCommand;
        public ICommand BackButtonCommand => _backButtonCommand ?? (_backButtonCommand = new DelegateCommand(async () => await BackButtonHandler(), BackButtonCanExecute)
                                                    .ObservesProperty(() => IsBackButtonVisible)
                                                    .ObservesProperty(() => IsBackButtonEnabled)
                                                    .ObservesProperty(() => IsBusy));

        /// <summary>
        /// Same rule as next: visible, enabled and not busy.
        /// </summary>
        protected virtual bool BackButtonCanExecute()
        {
            return IsBackButtonVisible && IsBackButtonEnabled && !IsBusy;
        }

        public bool IsBackButtonEnabled
        {
            get => _isBackButtonEnabled;
            set => SetProperty(ref _isBackButtonEnabled, value);
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => SetProperty(ref _isBackButtonVisible, value);
        }

        protected virtual async Task BackButtonHandler()
        {
            IsBusy = true;
            await BackButtonClicked();
            IsBusy = false;
        }

        /// <summary>
        /// Default logs the page name and then navigates back one page.
        /// </summary>
        protected virtual async Task BackButtonClicked()
        {
            Logging.LogEvent(GetPageName() + " | NavigateBack");
            await NavigateBack();
        }
        #endregion

        #region CancelButton
        //Cancel Button
        private bool _isCancelButtonEnabled = true;
        private bool _isCancelButtonVisible = true;

        ICommand _cancelButtonCommand;
        public ICommand CancelButtonCommand => _cancelButtonCommand ?? (_cancelButtonCommand = new DelegateCommand(async () => await CancelButtonHandler(), CancelButtonCanExecute)
                                                    .ObservesProperty(() => IsCancelButtonVisible)
                                                    .ObservesProperty(() => IsCancelButtonEnabled)
                                                    .ObservesProperty(() => IsBusy));

        protected virtual bool CancelButtonCanExecute()
        {
            return IsCancelButtonVisible && IsCancelButtonEnabled && !IsBusy;
        }

        public bool IsCancelButtonEnabled
        {
            get => _isCancelButtonEnabled;
            set => SetProperty(ref _isCancelButtonEnabled, value);
        }

        public bool IsCancelButtonVisible
        {
            get => _isCancelButtonVisible;
            set => SetProperty(ref _isCancelButtonVisible, value);
        }

        /// <summary>
        /// IsBusy is set before the dialog so that every button stays disabled while it is shown;
        /// choosing No only clears IsBusy again.
        /// </summary>
        protected virtual async Task CancelButtonHandler()
        {
            IsBusy = true;
            // Returns true for the accept button OK and false for No.
            bool userConfirmation = await PageDialogService.DisplayAlertAsync("Alert", "Are you sure you want to cancel this?", "OK", "No");
            if (userConfirmation)
            {
                await CancelButtonClicked();
            }
            IsBusy = false;
        }
        /// <summary>
        /// Default logs and returns to the root page, dropping the whole flow instead of going back
        /// one page.
        /// </summary>
        protected virtual async Task CancelButtonClicked()
        {
            Logging.LogEvent(GetPageName() + " | NavigateBackToRoot");
            await NavigateBackToRoot();
        }
        #endregion

    }
}
