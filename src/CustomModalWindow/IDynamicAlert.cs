/*
 * Alert operations: Show with a title and message, Update and Dismiss, and an icon alert that
 * completes with a bool.
 */
using System.Threading.Tasks;
using Syrovex.Core;

namespace Syrovex.CustomModalWindow
{
    public interface IDynamicAlert
    {
        void Show(string title, string message);
        void Update(string message);
        void Dismiss();
        /// <summary>
        /// Takes an icon, a face-recognition flag, a display time in seconds and two button labels.
        /// </summary>
        Task<bool> ShowIconAlert(string title, string message, IconType iconType, bool isFaceRec, int displayTimeSec, string acceptButton, string cancelButton);
    }
}
