// Stands in for Prism.Navigation of Prism.Forms: navigation by page name / URI, parameters, results and the page lifecycle interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface IConfirmNavigationAsync
    {
        Task<bool> CanNavigateAsync(INavigationParameters parameters);
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        // "a=1&b=x y": each pair splits at its first '=', so a value may itself hold '?' and '='.
        public NavigationParameters(string query)
        {
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                Add(Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq)),
                    eq < 0 ? null : Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
        }

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!ContainsKey(key))
                return false;
            var raw = this[key];
            if (raw is T typed)
                value = typed;
            else if (raw is IConvertible)
                value = (T)Convert.ChangeType(raw, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            else
                return false;
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public class NavigationException : Exception
    {
        public const string CanNavigateFailed = "The page or its view model refused to navigate away.";
        public const string NoPageIsRegistered = "No page is registered for navigation under this name.";
        public const string CannotGoBack = "There is no page to go back to.";

        public NavigationException(string message, Page page, Exception innerException = null) : base(message, innerException) => Page = page;

        public Page Page { get; }
    }

    public class PageNavigationInfo
    {
        public string Name { get; internal set; }
        public Type Type { get; internal set; }
        internal Type ViewModelType { get; set; }
    }

    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, PageNavigationInfo> Pages = new Dictionary<string, PageNavigationInfo>();

        internal static void Register(string name, Type pageType, Type viewModelType)
        {
            lock (Pages)
                Pages[name] = new PageNavigationInfo { Name = name, Type = pageType, ViewModelType = viewModelType };
        }

        public static PageNavigationInfo GetPageNavigationInfo(string name)
        {
            lock (Pages)
                return Pages.TryGetValue(name, out var info) ? info : null;
        }

        public static PageNavigationInfo GetPageNavigationInfo(Type pageType)
        {
            lock (Pages)
                return Pages.Values.FirstOrDefault(i => i.Type == pageType);
        }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
    }

    public static class INavigationServiceExtensions
    {
        // "/NavigationPage/MainPage/SignInOutPage": the pages shown from the application's root up to
        // the service's page (a tab stands for its TabbedPage).
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            var target = (navigationService as IPageAware)?.Page;
            if (target?.Parent is TabbedPage tabbedPage)
                target = tabbedPage;
            var root = Application.Current?.MainPage;
            var shown = new List<Page>();
            void Add(Page page)
            {
                shown.Add(page);
                if (page is NavigationPage navigationPage)
                    foreach (var child in navigationPage.Navigation.NavigationStack)
                        Add(child);
            }
            if (root != null)
                foreach (var page in new[] { root }.Concat(root.Navigation.ModalStack))
                    Add(page);
            var end = shown.IndexOf(target);
            var names = shown.Take(end < 0 ? shown.Count : end + 1)
                .Select(p => PageNavigationRegistry.GetPageNavigationInfo(p.GetType())?.Name ?? p.GetType().Name);
            return "/" + string.Join("/", names);
        }
    }

    // Navigates relative to its page (IPageAware.Page; when unset, to the application's main page).
    public class PageNavigationService : INavigationService, IPageAware
    {
        protected readonly IContainerProvider _container;
        protected readonly IApplicationProvider _applicationProvider;
        protected readonly IPageBehaviorFactory _pageBehaviorFactory;

        public PageNavigationService(IContainerProvider container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory)
        {
            _container = container;
            _applicationProvider = applicationProvider;
            _pageBehaviorFactory = pageBehaviorFactory;
        }

        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public virtual Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) =>
            NavigateInternal(name, parameters, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated) =>
            NavigateInternal(name, parameters, useModalNavigation, animated);

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public virtual Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackInternal(parameters, null, true);

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) => GoBackToRootInternal(parameters);

        protected virtual Page GetCurrentPage() => Page ?? _applicationProvider.MainPage;

        private static NavigationPage FindNavigationPage(Page page)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is NavigationPage navigationPage)
                    return navigationPage;
            return null;
        }

        // Navigated-to for a page; a TabbedPage passes it on to its tabs (all of them when first
        // shown, else the selected one), skipping tabs that share the TabbedPage's view model.
        private static void NotifyNavigatedTo(Page page, INavigationParameters parameters, bool allTabs)
        {
            PageUtilities.OnNavigatedTo(page, parameters);
            if (page is TabbedPage tabbedPage)
                foreach (var tab in TabsOf(tabbedPage, allTabs))
                    PageUtilities.OnNavigatedTo(tab, parameters);
        }

        private static IEnumerable<Page> TabsOf(TabbedPage tabbedPage, bool all) =>
            (all ? tabbedPage.Children : new[] { tabbedPage.CurrentPage }.Where(p => p != null))
                .Select(p => p is NavigationPage n ? n.CurrentPage : p)
                .Where(p => p != null && !ReferenceEquals(p.BindingContext, tabbedPage.BindingContext));

        // Sets each page's view model (registered or named <page type>ViewModel) unless the page set its
        // own; the view model is built by the container with a navigation service bound to the page.
        private void AutowireViewModel(Page page, Type viewModelType)
        {
            var children = page is NavigationPage n ? n.Navigation.NavigationStack : page is TabbedPage t ? t.Children : (IEnumerable<Page>)new Page[0];
            foreach (var child in children)
                AutowireViewModel(child, null);
            var type = page.GetType();
            viewModelType = viewModelType ?? PageNavigationRegistry.GetPageNavigationInfo(type)?.ViewModelType
                ?? type.Assembly.GetTypes().FirstOrDefault(t => t.Name == type.Name + "ViewModel");
            if (viewModelType == null || (page.BindingContext != null && !ReferenceEquals(page.BindingContext, page.Parent?.BindingContext)))
                return;
            var navigationService = _container.Resolve<INavigationService>();
            ((IPageAware)navigationService).Page = page;
            page.BindingContext = _container.Resolve(viewModelType, (typeof(INavigationService), navigationService));
        }

        private Page CreatePage(string name)
        {
            var info = PageNavigationRegistry.GetPageNavigationInfo(name)
                ?? throw new NavigationException($"{NavigationException.NoPageIsRegistered} ({name})", null);
            // Forms' own pages (NavigationPage, TabbedPage) are made with their parameterless constructor.
            var page = (Page)(info.Type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(info.Type) : _container.Resolve(info.Type));
            AutowireViewModel(page, info.ViewModelType);
            _pageBehaviorFactory.ApplyPageBehaviors(page);
            return page;
        }

        // name: "Page", "Page?Key=Value", "A/B" (B shown from A, or pushed into A when A is a NavigationPage),
        // "/A/B" or "scheme:///A/B" (replaces the application's main page), "../" (one page back each).
        protected virtual async Task<INavigationResult> NavigateInternal(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var result = new NavigationResult();
            try
            {
                var query = name.IndexOf('?');
                var scheme = name.IndexOf("://", StringComparison.Ordinal);
                var absolute = name.StartsWith("/") || (scheme >= 0 && (query < 0 || scheme < query));
                var path = scheme >= 0 && absolute ? name.Substring(scheme + 3) : name;
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var back = segments.TakeWhile(s => s == "..").Count();
                segments.RemoveRange(0, back);

                if (back > 0)
                {
                    // Pages under the top one are removed quietly; the top one goes back as usual.
                    var navigationPage = FindNavigationPage(GetCurrentPage());
                    for (var i = 1; i < back; i++)
                    {
                        var below = navigationPage.Navigation.NavigationStack[navigationPage.Navigation.NavigationStack.Count - 2];
                        navigationPage.Navigation.RemovePage(below);
                        PageUtilities.DestroyPage(below);
                    }
                    var backResult = await GoBackInternal(parameters, useModalNavigation, animated);
                    if (!backResult.Success || segments.Count == 0)
                        return backResult;
                }

                // Each page gets its own query values plus the parameters passed in.
                var targets = segments.Select(segment =>
                {
                    var q = segment.IndexOf('?');
                    // Query values are only handed on as parameters. Prism.Forms also acts on
                    // known ones such as useModalNavigation and selectedTab, which this stub
                    // ignores, so a TabbedPage keeps its default tab.
                    var segmentParameters = q < 0 ? new NavigationParameters() : new NavigationParameters(segment.Substring(q + 1));
                    foreach (var entry in parameters ?? new NavigationParameters())
                        segmentParameters.Add(entry.Key, entry.Value);
                    return (Name: q < 0 ? segment : segment.Substring(0, q), Parameters: (INavigationParameters)segmentParameters);
                }).ToList();
                if (targets.Count == 0)
                    return result;

                var from = absolute ? PageUtilities.GetCurrentPage(_applicationProvider.MainPage) : PageUtilities.Leaf(GetCurrentPage());
                var firstParameters = targets[0].Parameters;
                if (from != null && !await PageUtilities.CanNavigateAsync(from, firstParameters))
                    throw new NavigationException(NavigationException.CanNavigateFailed, from);

                var created = targets.Select(t => (Page: CreatePage(t.Name), t.Parameters)).ToList();
                foreach (var (page, pageParameters) in created)
                {
                    await PageUtilities.InitializeAsync(page, pageParameters);
                    if (page is TabbedPage tabbedPage)
                        foreach (var tab in TabsOf(tabbedPage, true))
                            await PageUtilities.InitializeAsync(tab, pageParameters);
                }

                var parent = absolute ? null : GetCurrentPage();
                var oldPages = new List<Page>();
                foreach (var (page, _) in created)
                {
                    if (parent == null)
                    {
                        var oldRoot = _applicationProvider.MainPage;
                        while (oldRoot?.Navigation.ModalStack.Count > 0)
                            oldPages.Add(await oldRoot.Navigation.PopModalAsync(false));
                        if (oldRoot != null)
                            oldPages.Add(oldRoot);
                        _applicationProvider.MainPage = page;
                    }
                    else
                        await PushPageAsync(parent, page, useModalNavigation, animated);
                    parent = page;
                }

                if (from != null)
                    PageUtilities.OnNavigatedFrom(from, firstParameters);
                foreach (var page in oldPages)
                    PageUtilities.DestroyPage(page);
                foreach (var (page, pageParameters) in created)
                    NotifyNavigatedTo(page, pageParameters, true);
                foreach (var tabbedPage in created.Select(c => c.Page).OfType<TabbedPage>())
                    if (tabbedPage.CurrentPage != null)
                        PageUtilities.SetActive(tabbedPage.CurrentPage, true);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }

        // Into parent when it is a NavigationPage, else onto the NavigationPage holding parent, else modally.
        protected virtual Task PushPageAsync(Page parent, Page page, bool? useModalNavigation, bool animated)
        {
            if (parent is NavigationPage parentNavigationPage)
                return parentNavigationPage.PushAsync(page, animated);
            if (useModalNavigation != true && FindNavigationPage(parent) is NavigationPage navigationPage)
                return navigationPage.PushAsync(page, animated);
            return _applicationProvider.MainPage.Navigation.PushModalAsync(page, animated);
        }

        protected virtual async Task<INavigationResult> GoBackInternal(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var result = new NavigationResult();
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var page = GetCurrentPage();
                var leaf = PageUtilities.Leaf(page);
                if (!await PageUtilities.CanNavigateAsync(leaf, parameters))
                    throw new NavigationException(NavigationException.CanNavigateFailed, leaf);

                var navigationPage = FindNavigationPage(page);
                var top = page;
                while (top.Parent is Page parentPage)
                    top = parentPage;
                Page popped, shown;
                if (useModalNavigation != true && navigationPage?.Navigation.NavigationStack.Count > 1)
                {
                    popped = await navigationPage.PopAsync(animated);
                    shown = navigationPage.CurrentPage;
                }
                else if (_applicationProvider.MainPage.Navigation.ModalStack.Contains(top))
                {
                    popped = await _applicationProvider.MainPage.Navigation.PopModalAsync(animated);
                    shown = PageUtilities.GetCurrentPage(_applicationProvider.MainPage);
                }
                else
                    throw new NavigationException(NavigationException.CannotGoBack, page);

                PageUtilities.OnNavigatedFrom(PageUtilities.Leaf(popped), parameters);
                // The parameters reach OnNavigatedFrom and OnNavigatedTo exactly as passed.
                // Prism.Forms also adds a navigation mode to them (Back when going back, New when
                // navigating forward), which GetNavigationMode reads; this stub adds none, here or
                // in NavigateInternal.
                NotifyNavigatedTo(shown?.Parent is TabbedPage tabs ? tabs : shown, parameters, false);
                PageUtilities.DestroyPage(popped);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }

        protected virtual async Task<INavigationResult> GoBackToRootInternal(INavigationParameters parameters)
        {
            var result = new NavigationResult();
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var page = GetCurrentPage();
                if (!await PageUtilities.CanNavigateAsync(PageUtilities.Leaf(page), parameters))
                    throw new NavigationException(NavigationException.CanNavigateFailed, page);
                var navigationPage = FindNavigationPage(page) ?? throw new NavigationException(NavigationException.CannotGoBack, page);
                var popped = navigationPage.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                await navigationPage.PopToRootAsync(false);
                foreach (var poppedPage in popped)
                {
                    PageUtilities.OnNavigatedFrom(poppedPage, parameters);
                    PageUtilities.DestroyPage(poppedPage);
                }
                NotifyNavigatedTo(navigationPage.RootPage, parameters, false);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            return result;
        }
    }
}
