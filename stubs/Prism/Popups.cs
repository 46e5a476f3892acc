// Stands in for Rg.Plugins.Popup (PopupPage, IPopupNavigation) and Prism.Plugin.Popups (popup-aware navigation service).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    // A page shown modally over the current page.
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();

        // Popups live on the application's modal stack, above the pages shown.
        private class ModalPopupNavigation : IPopupNavigation
        {
            private static INavigation Modal => Application.Current?.MainPage?.Navigation;

            public IReadOnlyList<PopupPage> PopupStack => Modal?.ModalStack.OfType<PopupPage>().ToList() ?? new List<PopupPage>();

            /// <summary>
            /// Popups go onto the application's Xamarin.Forms modal stack, so they also appear in
            /// Navigation.ModalStack and count for modal pops. Rg.Plugins.Popup shows them in its
            /// own platform layer, outside that stack.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true) => Modal.PushModalAsync(page, animate);

            public Task PopAsync(bool animate = true) =>
                Modal?.ModalStack.LastOrDefault() is PopupPage
                    ? Modal.PopModalAsync(animate)
                    : throw new InvalidOperationException("No popup is shown.");
        }
    }
}

namespace Prism.Plugin.Popups
{
    // Navigation that also shows PopupPages by name (over the current page) and closes the top popup on going back.
    public class PopupPageNavigationService : PageNavigationService
    {
        protected readonly IPopupNavigation _popupNavigation;

        public PopupPageNavigationService(IPopupNavigation popupNavigation, IContainerProvider container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory)
            : base(container, applicationProvider, pageBehaviorFactory) => _popupNavigation = popupNavigation;

        protected override Page GetCurrentPage() => _popupNavigation.PopupStack.LastOrDefault() ?? base.GetCurrentPage();

        protected override Task PushPageAsync(Page parent, Page page, bool? useModalNavigation, bool animated) =>
            page is PopupPage popup ? _popupNavigation.PushAsync(popup, animated) : base.PushPageAsync(parent, page, useModalNavigation, animated);

        protected override async Task<INavigationResult> GoBackInternal(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var popup = _popupNavigation.PopupStack.LastOrDefault();
            if (popup == null)
                return await base.GoBackInternal(parameters, useModalNavigation, animated);
            var result = new NavigationResult();
            try
            {
                parameters = parameters ?? new NavigationParameters();
                if (!await PageUtilities.CanNavigateAsync(popup, parameters))
                    throw new NavigationException(NavigationException.CanNavigateFailed, popup);
                await _popupNavigation.PopAsync(animated);
                PageUtilities.OnNavigatedFrom(popup, parameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(_applicationProvider.MainPage), parameters);
                PageUtilities.DestroyPage(popup);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }

    public static class PopupRegistrationExtensions
    {
        // Makes TService the navigation service every page and the application get.
        public static IContainerRegistry RegisterPopupNavigationService<TService>(this IContainerRegistry containerRegistry)
            where TService : PopupPageNavigationService
        {
            containerRegistry.RegisterInstance(PopupNavigation.Instance);
            return containerRegistry.Register<INavigationService, TService>();
        }
    }
}
