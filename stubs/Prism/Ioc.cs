// Stands in for Prism.Ioc, Prism.Unity.Forms (PrismApplication on the Unity container), Prism.Services (page dialogs) and Prism.Behaviors.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.AppModel;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod);
        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerProvider
    {
        // Each (Type, Instance) pair overrides that dependency anywhere in the object graph being built.
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
            registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry, Func<IContainerProvider, object> factoryMethod) =>
            registry.RegisterSingleton(typeof(T), factoryMethod);

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        // The page is navigated to by name (the type name unless given); without a view model type the
        // view model is found by the name <page type name>ViewModel.
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page =>
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), null);

        /// <summary>
        /// Neither type is registered in the container here, unlike Prism, which registers the page
        /// under the name in the container and pairs the view model with it through
        /// ViewModelLocationProvider.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : Page =>
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), typeof(TViewModel));
    }

    internal class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            _container.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod)
        {
            _container.RegisterFactory(type, c => factoryMethod(this), new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            _container.RegisterType(from, to);
            return this;
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
            _container.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; }

        // Not tied to a page: navigates from the application's main page.
        public INavigationService NavigationService { get; }

        protected PrismApplication(IPlatformInitializer platformInitializer = null)
        {
            var container = new UnityContainerExtension();
            Container = container;
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterInstance<IContainerRegistry>(container);
            container.RegisterSingleton<IApplicationProvider, ApplicationProvider>();
            container.RegisterSingleton<IPageBehaviorFactory, PageBehaviorFactory>();
            container.RegisterSingleton<IPageDialogService, PageDialogService>();
            container.Register<INavigationService, PageNavigationService>();
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = Container.Resolve<INavigationService>();
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep() => ForShownPages(a => a.OnSleep());

        protected override void OnResume() => ForShownPages(a => a.OnResume());

        // Every page on the path to the one shown (top modal, NavigationPage, TabbedPage, tab) and its view model.
        private void ForShownPages(Action<IApplicationLifecycleAware> action)
        {
            // Each page on the path and its view model get the call here, unlike Prism, which
            // calls OnSleep and OnResume only on the page GetCurrentPage returns and its view
            // model.
            for (var page = MainPage?.Navigation.ModalStack.LastOrDefault() ?? MainPage; page != null;
                 page = page is NavigationPage n ? n.CurrentPage : (page as TabbedPage)?.CurrentPage)
                PageUtilities.Invoke(page, action);
        }
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        private readonly IApplicationProvider _applicationProvider;

        public PageDialogService(IApplicationProvider applicationProvider) => _applicationProvider = applicationProvider;

        private Page CurrentPage => PageUtilities.GetCurrentPage(_applicationProvider.MainPage);

        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            CurrentPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            CurrentPage.DisplayAlert(title, message, acceptButton, cancelButton);
    }
}

namespace Prism.Behaviors
{
    public interface IPageBehaviorFactory
    {
        void ApplyPageBehaviors(Page page);
    }

    public class PageBehaviorFactory : IPageBehaviorFactory
    {
        public virtual void ApplyPageBehaviors(Page page)
        {
            // Only tabbed pages get a behavior here, unlike Prism, whose factory also adds
            // behaviors to navigation and carousel pages and a lifecycle behavior to every page.
            if (page is TabbedPage)
                page.Behaviors.Add(new TabbedPageActiveAwareBehavior());
        }
    }

    // Keeps IActiveAware.IsActive of the tabs' view models in step with the selected tab.
    internal class TabbedPageActiveAwareBehavior : BehaviorBase<TabbedPage>
    {
        private Page _current;

        protected override void OnAttachedTo(TabbedPage bindable)
        {
            base.OnAttachedTo(bindable);
            _current = bindable.CurrentPage;
            bindable.CurrentPageChanged += OnCurrentPageChanged;
            bindable.Appearing += OnAppearing;
            bindable.Disappearing += OnDisappearing;
        }

        protected override void OnDetachingFrom(TabbedPage bindable)
        {
            bindable.CurrentPageChanged -= OnCurrentPageChanged;
            bindable.Appearing -= OnAppearing;
            bindable.Disappearing -= OnDisappearing;
            base.OnDetachingFrom(bindable);
        }

        // The selected tab is active only while its tabbed page is on screen.
        private void OnAppearing(object sender, EventArgs e) => PageUtilities.SetActive(AssociatedObject.CurrentPage, true);

        private void OnDisappearing(object sender, EventArgs e) => PageUtilities.SetActive(AssociatedObject.CurrentPage, false);

        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            if (_current != null)
                PageUtilities.SetActive(_current, false);
            _current = AssociatedObject.CurrentPage;
            if (_current != null)
                PageUtilities.SetActive(_current, true);
        }
    }

    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject.BindingContext;
    }

    // Runs Command (with CommandParameter, or else the event's arguments) when the event named EventName fires.
    public class EventToCommandBehavior : BehaviorBase<BindableObject>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            _event = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"No event '{EventName}' on {bindable.GetType().Name}");
            _handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            _event.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var parameter = CommandParameter ?? e;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}
