using System.IO;
using System.Linq;
using Syrovex.Database;
using Syrovex.Host;
using Syrovex.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Syrovex.Tests
{
    public class StartUpTests
    {
        // A fresh device known to the server syncs on first start and shows MainPage with the seeded data.
        [Fact]
        public void FirstStartSyncsAndShowsMainPage()
        {
            using var session = AppSession.Synced();
            Assert.Equal(1, DatabaseManager.GetInstance().GetClientsCount().GetAwaiter().GetResult());
        }

        // A fresh device without a network cannot reach the server and shows the no-internet message.
        [Fact]
        public void FirstStartWithoutNetworkShowsNoInternet()
        {
            using var session = StartUnplugged();
            Assert.Equal("Please check internet connection and try again", session.ViewModel<ErrorMessagePageViewModel>().Message);
        }

        // A device the server does not know goes to registration; an empty code cannot be sent, a wrong one is
        // refused, the seeded pre-registration code registers and syncs the device.
        [Fact]
        public void UnknownDeviceRegistersWithPreRegistrationCode()
        {
            using var session = StartUnplugged();
            session.ServerScalar("UPDATE tblDevices SET device_unique_id = NULL WHERE device_id = 1");
            // Network back, the kiosk is restarted.
            HeadlessPlatform.Start(Path.Combine(session.Folder, "device"), session.ServerUrl);
            session.WaitForScreen("DeviceRegistrationPage");
            var vm = session.ViewModel<DeviceRegistrationPageViewModel>();

            HeadlessPlatform.Run(() => vm.PreRegisterCode = "");
            Assert.False(HeadlessPlatform.Run(() => vm.PreRegisterCommand.CanExecute()));

            SendCode(vm, "00000000-0000-0000-0000-000000000000");
            Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.Alerts.Any(a => a.Contains("Invalid registration code. Please try again!"))));

            SendCode(vm, "5b1e2c3d-4f5a-4b6c-8d7e-9f0a1b2c3d4e");
            session.WaitForScreen("HomePage", 120);
            Assert.Equal("8d3f6a2e-1b47-4c9e-a5d2-7e0c9b4f1a36", session.ServerScalar("SELECT device_unique_id FROM tblDevices WHERE device_id = 1"));
        }

        // The error page shows the text of the tag it is opened with.
        [Fact]
        public void ErrorPageShowsTextForItsTag()
        {
            using var session = AppSession.Synced();
            HeadlessPlatform.Run(() => ((App)Xamarin.Forms.Application.Current).GotoErrorPage("InactiveDevice"));
            session.WaitForScreen("ErrorMessagePage");
            Assert.Equal("Device is inactive. Please contact customer services on +44(0) 20 7946 0000", session.ViewModel<ErrorMessagePageViewModel>().Message);
        }

        /// <summary>Starts a fresh device with its network pulled and waits for the error page it ends on.</summary>
        static AppSession StartUnplugged()
        {
            Connectivity.Unplugged = true;
            try
            {
                var session = new AppSession();
                session.WaitForScreen("ErrorMessagePage");
                return session;
            }
            finally
            {
                Connectivity.Unplugged = false;
            }
        }

        /// <summary>Types the code on the code tab and taps Register once the app enables it.</summary>
        static void SendCode(DeviceRegistrationPageViewModel vm, string code)
        {
            HeadlessPlatform.Run(() => vm.PreRegisterCode = code);
            Assert.True(HeadlessPlatform.WaitFor(() => vm.PreRegisterCommand.CanExecute()));
            HeadlessPlatform.Run(() => vm.PreRegisterCommand.Execute());
        }
    }
}
