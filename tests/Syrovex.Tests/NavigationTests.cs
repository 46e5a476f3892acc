using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Syrovex.Host;
using Syrovex.ViewModels;
using Syrovex.Views;
using Xamarin.Forms;
using Xunit;

namespace Syrovex.Tests
{
    /// <summary>The URI forms the app navigates by, through the app's own NavigationService on its registered pages.</summary>
    public class NavigationTests
    {
        // "Name?Key=Value" with a value holding '?' and '=', parameters passed alongside, back with parameters, back to root.
        [Fact]
        public void RelativeNamesCarryParametersBackAndToRoot()
        {
            using var session = AppSession.Synced();
            var nav = Nav();
            Assert.IsType<Syrovex.Services.NavigationService>(nav);

            Go(() => nav.NavigateAsync("PinNumberInputPage?Page=ManualUserSearchPage?Page=Evacuation"));
            var pin = session.ViewModel<PinNumberInputPageViewModel>();
            Assert.Equal("Admin access using pin number", pin.SubTitle);
            // Only the whole value "ManualUserSearchPage?Page=Evacuation" sends the admin PIN on to the evacuation confirmation.
            HeadlessPlatform.Run(() =>
            {
                foreach (char digit in "4321") pin.NumberButtonCommand.Execute(digit.ToString());
                pin.NextButtonCommand.Execute(null);
            });
            session.WaitForScreen("ManualUserSearchPage");
            var search = session.ViewModel<ManualUserSearchPageViewModel>();
            Assert.Equal("Who will confirm this evacuation?", search.HeaderText);

            Go(() => nav.NavigateAsync("ErrorMessagePage", new NavigationParameters { { "tag", "NoInternet" } }));
            Assert.Equal("Please check internet connection and try again", session.ViewModel<ErrorMessagePageViewModel>().Message);

            Go(() => nav.GoBackAsync(new NavigationParameters { { "Page", "FailedReport" } }));
            Assert.Same(search, session.ViewModel<ManualUserSearchPageViewModel>());
            Assert.Equal("Select operative that is having problems", search.HeaderText);

            Go(() => nav.GoBackToRootAsync());
            Assert.Equal("HomePage", HeadlessPlatform.Screen);
            Assert.Single(HeadlessPlatform.Run(() => Application.Current.MainPage.Navigation.NavigationStack));
        }

        // "../../" pops two pages; "Syrovex:///Name" and "/NavigationPage/MainPage" replace the main page;
        // "NavigationPage/MainPage" from a page outside a NavigationPage shows MainPage over it.
        [Fact]
        public void PopAndAbsoluteUris()
        {
            using var session = AppSession.Synced();
            var nav = Nav();
            Go(() => nav.NavigateAsync("ErrorMessagePage?tag=SyncFail"));
            Go(() => nav.NavigateAsync("ErrorMessagePage?tag=NoInternet"));
            Go(() => nav.NavigateAsync("../../"));
            Assert.Equal("HomePage", HeadlessPlatform.Screen);
            Assert.Single(HeadlessPlatform.Run(() => Application.Current.MainPage.Navigation.NavigationStack));

            Go(() => nav.NavigateAsync("Syrovex:///ErrorMessagePage?tag=InactiveDevice"));
            Assert.IsType<ErrorMessagePage>(HeadlessPlatform.Run(() => Application.Current.MainPage));
            Assert.StartsWith("Device is inactive.", session.ViewModel<ErrorMessagePageViewModel>().Message);

            Go(() => nav.NavigateAsync("NavigationPage/MainPage"));
            Assert.Equal("HomePage", HeadlessPlatform.Screen);
            Assert.Single(HeadlessPlatform.Run(() => Application.Current.MainPage.Navigation.ModalStack));

            Go(() => nav.NavigateAsync("/NavigationPage/MainPage"));
            var root = HeadlessPlatform.Run(() => Application.Current.MainPage);
            Assert.IsType<MainPage>(((NavigationPage)root).RootPage);
            Assert.Empty(HeadlessPlatform.Run(() => root.Navigation.ModalStack));
            Assert.Equal("HomePage", HeadlessPlatform.Screen);
        }

        /// <summary>The navigation service App registers (App.NavigationService navigates from the main page).</summary>
        static INavigationService Nav() => HeadlessPlatform.Run(() => ((Prism.Unity.PrismApplication)Application.Current).NavigationService);

        /// <summary>Navigates on the UI thread and waits until it succeeded and the page is shown.</summary>
        static void Go(Func<Task<INavigationResult>> navigate)
        {
            var task = HeadlessPlatform.Run(navigate);
            Assert.True(HeadlessPlatform.WaitFor(() => task.IsCompleted));
            Assert.True(task.Result.Success, task.Result.Exception?.ToString());
            HeadlessPlatform.WaitIdle();
        }
    }
}
