// Stands in for Prism.Core / Prism.Forms basics the app calls: IPlatformInitializer, IActiveAware, IApplicationLifecycleAware, BindableBase, DelegateCommand, IPageAware, IApplicationProvider, PageUtilities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Events
{
    // src/Utils/LocalPropertiesStorage.cs imports this namespace but uses none of its types.
    internal static class NamespaceMarker { }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raised at once on the calling thread, unlike Prism, which posts it to the
        /// synchronization context captured at construction.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        // Re-evaluates CanExecute whenever the property named by the expression (e.g. () => IsBusy) changes.
        protected void Observe<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            owner.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
                    RaiseCanExecuteChanged();
            };
        }

        protected abstract bool CanExecuteCore(object parameter);
        protected abstract void ExecuteCore(object parameter);
        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
        void ICommand.Execute(object parameter) => ExecuteCore(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            // A null canExecuteMethod means always executable here, unlike Prism, whose
            // two-argument constructor throws ArgumentNullException for it.
            _canExecute = canExecuteMethod ?? (() => true);
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        protected override bool CanExecuteCore(object parameter) => CanExecute();
        protected override void ExecuteCore(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            // No check of T is made here, unlike Prism, which throws InvalidCastException when T
            // is a value type that is not nullable.
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? (_ => true);
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override bool CanExecuteCore(object parameter) => CanExecute(parameter == null ? default : (T)parameter);
        protected override void ExecuteCore(object parameter) => Execute(parameter == null ? default : (T)parameter);
    }
}

namespace Prism.Common
{
    public interface IPageAware
    {
        Page Page { get; set; }
    }

    public interface IApplicationProvider
    {
        Page MainPage { get; set; }
    }

    public class ApplicationProvider : IApplicationProvider
    {
        public Page MainPage
        {
            get => Application.Current.MainPage;
            set => Application.Current.MainPage = value;
        }
    }

    public static class PageUtilities
    {
        // Runs the action on the page and on its view model (BindingContext) when they implement T.
        internal static void Invoke<T>(object page, Action<T> action)
        {
            if (page is T view)
                action(view);
            var context = (page as BindableObject)?.BindingContext;
            if (context is T viewModel && !ReferenceEquals(context, page))
                action(viewModel);
        }

        internal static async Task InitializeAsync(object page, INavigationParameters parameters)
        {
            Invoke<IInitialize>(page, i => i.Initialize(parameters));
            var tasks = new List<Task>();
            Invoke<IInitializeAsync>(page, i => tasks.Add(i.InitializeAsync(parameters)));
            foreach (var task in tasks)
                await task;
        }

        public static async Task<bool> CanNavigateAsync(object page, INavigationParameters parameters)
        {
            // Both page and view model are asked, and IConfirmNavigation never is; Prism asks only
            // the first of the two that implements IConfirmNavigationAsync and otherwise falls
            // back to IConfirmNavigation.
            var checks = new List<Task<bool>>();
            Invoke<IConfirmNavigationAsync>(page, c => checks.Add(c.CanNavigateAsync(parameters)));
            foreach (var check in checks)
                if (!await check)
                    return false;
            return true;
        }

        public static void OnNavigatedFrom(object page, INavigationParameters parameters) =>
            Invoke<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));

        public static void OnNavigatedTo(object page, INavigationParameters parameters) =>
            Invoke<INavigatedAware>(page, a =>
            {
                // This console trace line is written only by the stub; Prism logs nothing here.
                Console.WriteLine("[prism] " + a.GetType().Name + ".OnNavigatedTo");
                a.OnNavigatedTo(parameters);
            });

        public static void DestroyPage(Page page)
        {
            if (page is NavigationPage navigationPage)
                foreach (var child in navigationPage.Navigation.NavigationStack.Reverse())
                    DestroyPage(child);
            else if (page is TabbedPage tabbedPage)
                foreach (var child in tabbedPage.Children)
                    DestroyPage(child);
            // The page keeps its behaviors and BindingContext afterwards, unlike Prism, which
            // clears its behaviors and sets its BindingContext to null after Destroy.
            Invoke<IDestructible>(page, d => d.Destroy());
        }

        // The page the user sees: the top modal page, then the current page of each NavigationPage / TabbedPage.
        public static Page GetCurrentPage(Page mainPage) =>
            Leaf(mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage);

        internal static Page Leaf(Page page)
        {
            while (true)
            {
                var next = page is NavigationPage n ? n.CurrentPage : page is TabbedPage t ? t.CurrentPage : null;
                if (next == null)
                    return page;
                page = next;
            }
        }

        internal static void SetActive(Page page, bool isActive)
        {
            if (page is NavigationPage navigationPage)
                page = navigationPage.CurrentPage;
            Invoke<IActiveAware>(page, a => a.IsActive = isActive);
        }
    }
}
