/*
 * Each test starts a synced session, moves to one MainPage tab and checks what it shows or does:
 * the home location and on-site count, the admin PIN and its lock after wrong entries, Sync Now
 * pushing and pulling with its log row and description page, and the device settings and log
 * lines. Tab selects the tab on the UI thread and returns its view model; EnterPin taps digits and
 * Next there and can wait for the resulting alert. Each session's disposal stops its server, so no
 * state crosses tests beyond what AppSession resets.
 */
using System;
using System.Linq;
using Syrovex.Database;
using Syrovex.Host;
using Syrovex.Utils;
using Syrovex.ViewModels;
using Syrovex.Views.DeviceInfo;
using Syrovex.Views.Home;
using Syrovex.Views.Setting;
using Syrovex.Views.Sync;
using Xunit;
using static Syrovex.Tests.Drive;

namespace Syrovex.Tests
{
    public class MainTabsTests
    {
        // Home shows the device's project and zone and, with no open visit in the seed, nobody on site.
        [Fact]
        public void HomeShowsLocationAndOnSiteCount()
        {
            using var session = AppSession.Synced();
            var vm = session.ViewModel<HomePageViewModel>();
            // The count text arrives after the page is shown, so the assertions wait for it to be
            // set first.
            Assert.True(HeadlessPlatform.WaitFor(() => vm.OperativeCountText != null));
            Assert.Equal("Harbour Quay Tower", vm.ProjectName);
            Assert.Equal("Main Gate", vm.ZoneName);
            Assert.Equal("No Operatives on Site", vm.OperativeCountText);
        }

        // The admin PIN opens the admin options.
        [Fact]
        public void AdminPinOpensAdminOptions()
        {
            using var session = AppSession.Synced();
            var vm = Tab<SettingsPage, SettingsPageViewModel>(session);
            EnterPin(vm, "4321");
            session.WaitForScreen("AdminOptionsPage");
        }

        // Three wrong PINs lock the admin PIN for the auto-unlock delay; then even the right PIN is refused.
        [Fact]
        public void ThreeWrongAdminPinsLock()
        {
            using var session = AppSession.Synced();
            var vm = Tab<SettingsPage, SettingsPageViewModel>(session);
            // Each wrong entry waits for its own alert, so the three attempts are counted one
            // after another; the third one sets the lock.
            for (int i = 0; i < 3; i++) EnterPin(vm, "1111", true);
            Assert.Contains("entered incorrectly 3 consecutive times, wait 60 minutes to unlock this", HeadlessPlatform.Alerts.Last());
            // The lock is kept in the device's stored config_settings string, not only in memory.
            Assert.Contains("AdminPinLocked=1", DatabaseManager.GetInstance().GetDeviceModel().GetAwaiter().GetResult().config_settings);

            // The correct PIN entered while locked is answered with the lock alert and the screen
            // stays put.
            EnterPin(vm, "4321", true);
            Assert.Contains("consecutive times, wait", HeadlessPlatform.Alerts.Last());
            Assert.Equal("SettingsPage", HeadlessPlatform.Screen);
        }

        // The first start's sync is in the history; Sync Now pushes a local change and pulls a server change; its
        // log row opens in SyncDescriptionPage.
        [Fact]
        public void SyncNowPushesPullsAndLogs()
        {
            using var session = AppSession.Synced();
            // This local change is queued before Sync Now, so it must appear in the server's
            // device logs afterwards.
            CommonUtil.UpdateDeviceLogesTable(1, "Test", "pushed by Sync Now").GetAwaiter().GetResult();
            // Inserted straight into the server database with the current time and no sign-out
            // columns, so once pulled it counts as an open visit on home.
            session.ServerScalar("INSERT INTO tblTimeLogs (time_id, location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, login_device_id, login_date) VALUES (2, 1, 3, 3, 1, 2, 1, 1, @p0)",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            var vm = Tab<SyncPage, SyncPageViewModel>(session);
            Assert.True(HeadlessPlatform.WaitFor(() => !vm.IsLoading));
            Assert.Contains(vm.SyncLogsList, r => r.sync_status == "Success");
            // The highest log id before Sync Now, or 0 on an empty list through DefaultIfEmpty;
            // e.g. with ids 1 and 2 present, only a row with id 3 or more counts as the new sync.
            int last = vm.SyncLogsList.Select(r => r.log_id).DefaultIfEmpty().Max();
            HeadlessPlatform.Run(() => vm.OnSyncButtonClicked.Execute());
            Assert.True(HeadlessPlatform.WaitFor(() => vm.SyncLogsList.Any(r => r.log_id > last), TimeSpan.FromSeconds(60)));
            // Microsoft.Data.Sqlite returns integer results as Int64, hence the long literal.
            Assert.Equal(1L, session.ServerScalar("SELECT count(*) FROM tblDeviceLogs WHERE full_description = 'pushed by Sync Now'"));

            var row = vm.SyncLogsList.First(r => r.log_id > last);
            HeadlessPlatform.Run(() => vm.SyncLogItemTappedCommand.Execute(row));
            session.WaitForScreen("SyncDescriptionPage");
            var description = session.ViewModel<SyncDescriptionPageViewModel>();
            Assert.True(HeadlessPlatform.WaitFor(() => !description.IsLoading));
            Assert.Equal(row.sync_log, description.Logs);
            Assert.Equal(row.log_id, description.SyncLog.log_id);
            Assert.Equal("Success", description.SyncLog.sync_status);

            // Close; the pulled open visit shows on home.
            HeadlessPlatform.Run(() => description.CancelCommand.Execute());
            // Switching to Home makes it reload, and the pulled visit turns its count into one
            // operative.
            var home = Tab<HomePage, HomePageViewModel>(session);
            Assert.True(HeadlessPlatform.WaitFor(() => home.OperativeCountText == "1 Operative on Site"));
        }

        // Device info lists the device's settings; View Logs shows today's log lines.
        [Fact]
        public void DeviceInfoListsSettingsAndLogs()
        {
            using var session = AppSession.Synced();
            var vm = Tab<DeviceInfoPage, DeviceInfoPageViewModel>(session);
            // The list loads after the tab is shown, so this waits for an entry before checking
            // values.
            Assert.True(HeadlessPlatform.WaitFor(() => vm.InfoList.Any(i => i.DName == "manualsignin")));
            Assert.Contains(vm.InfoList, i => i.DName == "manualsignin" && i.DValue == "3");
            Assert.Contains(vm.InfoList, i => i.DName == "Time Between Sync" && i.DValue == "30 Mins");

            HeadlessPlatform.Run(() => vm.LoadLogsCommand.Execute(null));
            session.WaitForScreen("DeviceLogsPage");
            var logs = session.ViewModel<DeviceLogsPageViewModel>();
            // A log line is recognised by today's date in day/month/two-digit-year form followed
            // by " @ ".
            Assert.True(HeadlessPlatform.WaitFor(() => logs.Logs?.Contains(DateTime.Now.ToString("dd/MM/yy") + " @ ") == true));
        }

        /// <summary>Taps the PIN digits and Next; with alert, waits for the alert it answers with.</summary>
        static void EnterPin(SettingsPageViewModel vm, string pin, bool alert = false)
        {
            // The alert count is taken before tapping, so the wait below is for a new alert, not
            // one from an earlier attempt.
            int alerts = HeadlessPlatform.Alerts.Count;
            HeadlessPlatform.Run(() =>
            {
                foreach (char digit in pin) vm.NumberButtonCommand.Execute(digit.ToString());
                vm.NextButtonCommand.Execute(null);
            });
            // Also waiting for IsBusy to clear keeps the next entry from starting while this PIN
            // is still being checked.
            if (alert) Assert.True(HeadlessPlatform.WaitFor(() => HeadlessPlatform.Alerts.Count > alerts && !vm.IsBusy));
        }
    }
}
