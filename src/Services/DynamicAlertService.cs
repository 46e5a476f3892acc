/*
 * Shows alerts through an injected IDynamicAlert, either for a fixed number of seconds or as an
 * icon dialog that returns a bool.
 */
using Syrovex.CustomModalWindow;
using Syrovex.Core;
using System;
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public class DynamicAlertService : IDynamicAlertService
    {
        private readonly IDynamicAlert _dynamicAlert;
        public DynamicAlertService(IDynamicAlert dynamicAlert)
        {
            _dynamicAlert = dynamicAlert;
        }

        /// <summary>
        /// Shows, waits, then dismisses, so the returned task finishes only after the alert is
        /// gone; the default 5 becomes a 5000 ms delay, and 0 dismisses at once.
        /// </summary>
        public async Task Display(string title, string message, int displayTimeSec = 5)
        {
            _dynamicAlert.Show(title, message);
            await Task.Delay(displayTimeSec * 1000);
            _dynamicAlert.Dismiss();
        }

        public async Task<bool> ShowIconDialog(string title, string message, IconType iconType, bool isFaceRec, int displayTimeSec = 5, string acceptButton = "OK", string cancelButton = "")
        {
            return await _dynamicAlert.ShowIconAlert(title, message, iconType, isFaceRec, displayTimeSec, acceptButton,cancelButton);
        }
    }
}
