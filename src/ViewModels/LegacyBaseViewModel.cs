using System;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Syrovex.Database;
using Syrovex.Services;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// Base of the older page view models. Services are handed over after construction through
    /// Initialize/Init (or set on the fields); the footer commands call the virtual Next/Back/Cancel
    /// handlers. Header title, icon and gradient start from the current flow's settings, as in
    /// Base.BaseViewModel.
    /// </summary>
    public abstract class LegacyBaseViewModel : BindableBase, INavigatedAware, IActiveAware
    {
        protected INavigationService _navigationService;
        protected IPageDialogService _pageDialogService;
        protected IDynamicAlertService _dynamicAlert;
        protected ILocalLogsService _localLogsServices;
        protected DatabaseManager _database = DatabaseManager.GetInstance();

        private string _navTitle, _subTitle, _titleIcon, _nextButtonText = "Next";
        private Color _gradientStartColor, _gradientEndColor;
        private bool _isNextButtonEnable = true, _isNextButtonVisible = true, _isBackButtonVisible = true, _isMainTabbedPage, _isActive;
        private DateTime _lastContinue = DateTime.MinValue;

        protected LegacyBaseViewModel()
        {
            var settings = AppSettingsRepository.GetInstance();
            NavTitle = settings.HeaderTitle;
            TitleIcon = settings.HeaderIcon;
            GradientStartColor = settings.StartGradientColor;
            GradientEndColor = settings.EndGradientColor;
            NextCommand = new DelegateCommand(NextClicked);
            BackCommand = new DelegateCommand(BackClicked);
            CancelCommand = new DelegateCommand(CancelClicked);
        }

        protected void Initialize(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
        }

        protected void Init(INavigationService navigationService, IPageDialogService pageDialogService, IDynamicAlertService dynamicAlertService)
        {
            Initialize(navigationService, pageDialogService);
            _dynamicAlert = dynamicAlertService;
        }

        public DelegateCommand NextCommand { get; set; }
        public DelegateCommand BackCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        public bool IsTablet => TargetIdiom.Tablet.Equals(Device.Idiom);
        public bool IsAndroid => "Android".Equals(Device.RuntimePlatform);
        public bool IsSensorAvailable => LocalPropertiesStorage.GetIsSensorPresent();

        public string NavTitle { get => _navTitle; set => SetProperty(ref _navTitle, value); }
        public string SubTitle { get => _subTitle; set => SetProperty(ref _subTitle, value); }
        public string TitleIcon { get => _titleIcon; set => SetProperty(ref _titleIcon, value); }
        public Color GradientStartColor { get => _gradientStartColor; set => SetProperty(ref _gradientStartColor, value); }
        public Color GradientEndColor { get => _gradientEndColor; set => SetProperty(ref _gradientEndColor, value); }
        public Thickness BottomMargin { get; set; } = new Thickness(10, 40, 0, 10);
        public string NextButtonText { get => _nextButtonText; set => SetProperty(ref _nextButtonText, value); }
        public bool IsNextButtonEnable { get => _isNextButtonEnable; set => SetProperty(ref _isNextButtonEnable, value); }
        public bool IsNextButtonVisible { get => _isNextButtonVisible; set => SetProperty(ref _isNextButtonVisible, value); }
        public bool IsBackButtonVisible { get => _isBackButtonVisible; set => SetProperty(ref _isBackButtonVisible, value); }
        public bool IsMainTabbedPage { get => _isMainTabbedPage; set => SetProperty(ref _isMainTabbedPage, value); }

        /// <summary>
        /// Set by the tabbed page when this view model's tab is selected or left.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set { if (SetProperty(ref _isActive, value)) IsActiveChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// False when called again within a second of the last true, so a double tap runs a handler
        /// once.
        /// </summary>
        protected bool ShouldContinue()
        {
            var now = DateTime.Now;
            if ((now - _lastContinue).TotalMilliseconds < 1000)
                return false;
            _lastContinue = now;
            return true;
        }

        public virtual void NextClicked()
        {
        }

        public virtual void BackClicked()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Asks for confirmation; "No" leaves the page as it is.
        /// </summary>
        public virtual async void CancelClicked()
        {
            if (await _pageDialogService.DisplayAlertAsync("Alert", "Are you sure you want to cancel this?", "OK", "No"))
                CancelYesClicked();
        }

        /// <summary>
        /// Cancelling discards the whole flow by returning to the navigation root.
        /// </summary>
        public virtual void CancelYesClicked()
        {
            _navigationService.GoBackToRootAsync();
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
    }
}
