/*
 * Gives page view-models optional services, shared bindable state (titles, busy flags, gradient
 * colours, a keyboard-aware bottom margin) and navigation wrappers. The constructor stores the
 * injected services, then fills the title, icon and gradient from AppSettingsService when one was
 * provided. NavigateToPage, NavigateBackToRoot and NavigateBack each tag the parameters with where
 * navigation came from. They optionally toggle IsBusy and run the Prism call on the main thread.
 * The focus command reads the stored keyboard height and grows BottomMargin by it while an input
 * has focus.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Syrovex.Helper;
using Syrovex.Services;
using Syrovex.Utils;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Syrovex.Utils.Constants.NavigationParameterNames;

namespace Syrovex.ViewModels.Base
{
    public abstract class BaseViewModel : BindableBase, INavigatedAware
    {
        protected INavigationService NavigationService { get; }
        protected ILocalLogsService LocalLogsService { get; }
        protected IPageDialogService PageDialogService { get; }
        protected IDynamicAlertService DynamicAlert { get; }
        protected IAppSettingsService AppSettingsService { get; }

        /// <summary>
        /// Extra height added to each keyboard height read in OnFocusChangeCommand; it is 0 by
        /// default.
        /// </summary>
        private readonly int _keyboardHeightOffSet;

        private string _title;
        private string _subTitle;
        private string _titleIcon;
        private bool _isBusy;
        private bool _isNotBusy = true;
        private Color _gradientStartColor;
        private Color _gradientEndColor;
        private ICommand _focusChangeCommand;

        /// <summary>
        /// Default margin used until the focus command first runs.
        /// </summary>
        private Thickness _bottomMargin = new Thickness
        {
            Left = 10,
            Top = 40,
            Right = 0,
            Bottom = 10
        };

        protected BaseViewModel(INavigationService navigationService,
            ILocalLogsService localLogsService = null,
            IPageDialogService pageDialogService = null,
            IDynamicAlertService dynamicAlert = null,
            IAppSettingsService appSettingsService = null,
            int keyboardHeightOffSet = 0)
        {
            // Only the navigation service is required. The other services may be null, so the
            // setup helpers below return early when AppSettingsService is missing.
            NavigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            LocalLogsService = localLogsService;
            PageDialogService = pageDialogService;
            DynamicAlert = dynamicAlert;
            AppSettingsService = appSettingsService;
            _keyboardHeightOffSet = keyboardHeightOffSet;
            // Runs before any subclass constructor body, so values a subclass sets there replace
            // these defaults.
            SetupTitleData();
            SetupBackgroundGradientData();
        }

        public bool IsTablet => TargetIdiom.Tablet.Equals(Device.Idiom);
        public bool IsPhone => TargetIdiom.Phone.Equals(Device.Idiom);
        public bool IsAndroid => "Android".Equals(Device.RuntimePlatform);
        public bool IsIOS => "iOS".Equals(Device.RuntimePlatform);
        public bool IsSensorAvailable => LocalPropertiesStorage.GetIsSensorPresent();


        private void SetupTitleData()
        {
            if (AppSettingsService == null)
                return;

            if (string.IsNullOrEmpty(NavTitle))
            {
                NavTitle = AppSettingsService.HeaderTitle;
            }

            if (string.IsNullOrEmpty(TitleIcon))
            {
                TitleIcon = AppSettingsService.HeaderIcon;
            }
        }

        public string NavTitle
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string SubTitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        public string TitleIcon
        {
            get => _titleIcon;
            set => SetProperty(ref _titleIcon, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // IsBusy and IsNotBusy keep each other inverted. SetProperty returns false when
                // the value is unchanged, which stops the two setters from calling each other
                // forever.
                if (SetProperty(ref _isBusy, value))
                    IsNotBusy = !_isBusy;
            }
        }

        public bool IsNotBusy
        {
            get => _isNotBusy;
            set
            {
                if (SetProperty(ref _isNotBusy, value))
                    IsBusy = !_isNotBusy;
            }
        }

        /// <summary>
        /// setBusy toggles IsBusy around the navigation, and useModelNavigation is passed through
        /// to Prism as its modal flag.
        /// </summary>
        public async Task<INavigationResult> NavigateToPage(string pageName, INavigationParameters navigationParameters = null, bool useModelNavigation = false, bool setBusy = false)
        {
            (navigationParameters = navigationParameters ?? new NavigationParameters()).Add("NavigatedFromUri", NavigationService?.GetNavigationUriPath());
            // A parameters object supplied by the caller is changed in place by these Adds, not
            // copied.
            navigationParameters.Add("NavigatedFromPage", GetPageName());
            // The query string is cut off, so "Detail?id=5" is recorded as "Detail".
            navigationParameters.Add("NavigatedToPage", StripPageNavigationParameters(pageName));
            navigationParameters.Add("NavigationType", NavigationTypes.ToPage);
            if (setBusy)
            {
                // Busy is set without waiting, through BeginInvoke, and cleared only after the
                // navigation task completes.
                MainThread.BeginInvokeOnMainThread(() => IsBusy = true);
            }

            // The animated Prism call runs on the UI thread; InvokeOnMainThreadAsync hands back
            // its result so it can be returned.
            var navigationResult = await MainThread.InvokeOnMainThreadAsync(() => NavigationService.NavigateAsync(pageName, navigationParameters, useModelNavigation, true));
            if (setBusy)
            {
                MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
            }

            return navigationResult;
        }

        public async Task<INavigationResult> NavigateBackToRoot(INavigationParameters navigationParameters = null, bool setBusy = false)
        {
            (navigationParameters = navigationParameters ?? new NavigationParameters()).Add("NavigatedFromUri", NavigationService?.GetNavigationUriPath());
            navigationParameters.Add("NavigatedFromPage", GetPageName());
            // The target is recorded as the fixed name MainPageViewModel.
            navigationParameters.Add("NavigatedToPage", "MainPageViewModel");
            navigationParameters.Add("NavigationType", NavigationTypes.BackToRoot);
            if (setBusy)
            {
                MainThread.BeginInvokeOnMainThread(() => IsBusy = true);
            }

            var navigationResult = await MainThread.InvokeOnMainThreadAsync(() => NavigationService.GoBackToRootAsync(navigationParameters));
            if (setBusy)
            {
                MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
            }

            return navigationResult;
        }

        public async Task<INavigationResult> NavigateBack(INavigationParameters navigationParameters = null, bool setBusy = false)
        {
            (navigationParameters = navigationParameters ?? new NavigationParameters()).Add("NavigatedFromUri", NavigationService?.GetNavigationUriPath());
            navigationParameters.Add("NavigatedFromPage", GetPageName());
            // A back step records no NavigatedToPage entry.
            navigationParameters.Add("NavigationType", NavigationTypes.Back);
            if (setBusy)
            {
                MainThread.BeginInvokeOnMainThread(() => IsBusy = true);
            }

            var navigationResult = await MainThread.InvokeOnMainThreadAsync(() => NavigationService.GoBackAsync(navigationParameters));
            if (setBusy)
            {
                MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
            }

            return navigationResult;
        }

        /// <summary>
        /// Both navigation hooks only log the page name and the current path.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            Logging.LogEvent($"{GetPageName()} | Page Path: {NavigationService.GetNavigationUriPath()}");
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            Logging.LogEvent($"{GetPageName()} | Page Path: {NavigationService.GetNavigationUriPath()}");
        }

        private void SetupBackgroundGradientData()
        {
            if (AppSettingsService == null)
                return;

            // Color.Default marks an unset colour, so only colours not already set are taken from
            // settings.
            if (GradientStartColor.Equals(Color.Default))
            {
                GradientStartColor = AppSettingsService.StartGradientColor;
            }

            if (GradientEndColor.Equals(Color.Default))
            {
                GradientEndColor = AppSettingsService.EndGradientColor;
            }
        }

        public Color GradientStartColor
        {
            get => _gradientStartColor;
            set => SetProperty(ref _gradientStartColor, value);
        }

        public Color GradientEndColor
        {
            get => _gradientEndColor;
            set => SetProperty(ref _gradientEndColor, value);
        }

        /// <summary>
        /// Created on first access and cached, so bindings get the same command instance each time.
        /// </summary>
        public ICommand FocusChangeCommand => _focusChangeCommand ??
                                              (_focusChangeCommand =
                                                  new Command<InputView>(async (searchBar)=> await OnFocusChangeCommand(searchBar)));


        public Thickness BottomMargin
        {
            get => _bottomMargin;
            set => SetProperty(ref _bottomMargin, value);
        }

        private async Task OnFocusChangeCommand(InputView searchBar)
        {
            Console.WriteLine("OnFocusChangeCommand = " + searchBar.IsFocused);
            var keyboardHeight = LocalPropertiesStorage.GetKeyboardHeight();
            // A stored height of 0 is treated as not yet measured: wait 800 ms and read once more.
            // If it is still 0, the margin is based on 0 plus the offset.
            if (keyboardHeight == 0)
            {
                Console.WriteLine("Keyboard height 0");
                await Task.Delay(800);
                keyboardHeight = LocalPropertiesStorage.GetKeyboardHeight();
            }

            keyboardHeight = keyboardHeight + _keyboardHeightOffSet;

            if (searchBar.IsFocused)
            {
                double bottomMargin;
                // Example: a keyboard of 300 with offset 0 gives a bottom of 235 on a tablet, 250
                // on an Android phone and 300 on other phones.
                if (IsTablet)
                    bottomMargin = keyboardHeight - 65;
                else if (IsAndroid)
                    bottomMargin = keyboardHeight - 50;
                else
                    bottomMargin = keyboardHeight;

                var topMargin = IsTablet ? 10 : 5;
                // Focused layout: top inset 10 on tablets and 5 on phones, with a 10-unit left
                // inset only in portrait.
                var leftMargin = (DeviceInfoHelper.GetInstance.DeviceOrientation == DisplayOrientation.Portrait) ? 10 : 0;
                BottomMargin = new Thickness
                {
                    Left = leftMargin,
                    Top = topMargin,
                    Right = 0,
                    Bottom = bottomMargin,
                };
            }
            else
            {
                Thickness thickness;
                if (DeviceInfoHelper.GetInstance.DeviceOrientation == DisplayOrientation.Portrait)
                {
                    thickness = new Thickness
                    {
                        Left = 0,
                        Top = 40,
                        Right = 0,
                        Bottom = 20,
                    };
                }
                else
                {
                    thickness = new Thickness
                    {
                        Left = 0,
                        Top = 40,
                        Right = 0,
                        Bottom = 10,
                    };
                }

                // After focus is lost, phones always get (0, 20, 0, 5); only tablets use the
                // orientation-dependent thickness built above.
                BottomMargin = IsTablet ? thickness : new Thickness(0, 20, 0, 5);
            }
        }

        protected string GetPageName()
        {
            // Without IPageAware the title stands in for the page name. Otherwise the registry
            // name for the current page's type is used, falling back to the title.
            if (!(NavigationService is IPageAware pageAware))
                return NavTitle;

            var page = pageAware.Page;
            var info = PageNavigationRegistry.GetPageNavigationInfo(page.GetType());
            return info?.Name ?? NavTitle;
        }

        protected string StripPageNavigationParameters(string pageName)
        {
            var normalizedName = pageName;
            // Only the first '?' matters; a name without one is returned unchanged.
            var queryIndex = normalizedName.IndexOf('?');
            if (queryIndex != -1)
            {
                normalizedName = normalizedName.Substring(0, queryIndex);
            }

            return normalizedName;
        }
    }
}
