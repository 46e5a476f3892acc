/*
 * Extends Prism's popup-aware navigation service so that forward and back navigation run without
 * animation, and replaces going back to the root. Going to the root first checks whether the
 * current page may leave, then pops the stack. It then sends navigated-from to the old top page,
 * destroys each popped page and sends navigated-to to the root, or to the active child inside a
 * tabbed or carousel root. Failures come back in the result's Exception instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Prism.Behaviors;
using Prism.Ioc;

namespace Syrovex.Services {
    public class NavigationService : PopupPageNavigationService {
        public NavigationService(IPopupNavigation popupNavigation, IContainerProvider container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory) : base(popupNavigation, container, applicationProvider, pageBehaviorFactory) {
        }

        /// <summary>
        /// Null lets the base choose between modal and stack navigation, and false turns animation
        /// off; NavigateAsync below passes the same pair.
        /// </summary>
        public virtual  Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackInternal(parameters, null, false);

        protected override async Task<INavigationResult> GoBackToRootInternal(INavigationParameters parameters) {
            var result = new NavigationResult();
            try {
                if (parameters == null) {
                    parameters = new NavigationParameters();
                }

                var page = GetCurrentPage();

                var canNavigate = await PageUtilities.CanNavigateAsync(page, parameters);

                if (!canNavigate) {
                    result.Exception = new NavigationException(NavigationException.CanNavigateFailed, page);
                    return result;
                }

                // Reversing puts the top page at index 0 and the root last, so once the root is
                // removed the list holds the pages that PopToRootAsync discards.
                var pagesToDestroy = page.Navigation.NavigationStack.ToList();
                pagesToDestroy.Reverse();
                var root = pagesToDestroy.Last();
                pagesToDestroy.Remove(root);

                await page.Navigation.PopToRootAsync();

                // Only the page that was visible gets navigated-from; the pages beneath it are
                // destroyed without that call.
                Page currentPage = pagesToDestroy[0];
                PageUtilities.OnNavigatedFrom(currentPage, parameters);

                foreach (var destroyPage in pagesToDestroy) {
                    PageUtilities.DestroyPage(destroyPage);
                }

                OnNavigatedTo(root, parameters);

                result.Success = true;
            } catch (Exception ex) {
                result.Exception = ex;
            }

            return result;
        }
        public override Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateInternal(name, parameters, null, false);

        /// <summary>
        /// Chooses which page receives navigated-to: the visible page of a navigation tab, the
        /// current tab itself, the carousel's current page, or else the page itself.
        /// </summary>
        private static void OnNavigatedTo(Page toPage, INavigationParameters parameters) {
            if (toPage is TabbedPage tabbedPage && tabbedPage.CurrentPage != null) {
                if (tabbedPage.CurrentPage is NavigationPage navPage) {
                    PageUtilities.OnNavigatedTo(navPage.CurrentPage, parameters);
                } else if (!ReferenceEquals(tabbedPage.BindingContext, tabbedPage.CurrentPage.BindingContext)) {
                    //Because Tabbed Pages share a bindingContext with their children
                    //We should only call it if they don't share (For example, Navigation Pages)
                    PageUtilities.OnNavigatedTo(tabbedPage.CurrentPage, parameters);
                }
            } else if (toPage is CarouselPage carouselPage) {
                PageUtilities.OnNavigatedTo(carouselPage.CurrentPage, parameters);
            } else {
                PageUtilities.OnNavigatedTo(toPage, parameters);
            }
        }
    }
}
