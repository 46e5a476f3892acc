/*
 * Timed alerts that default to 5 seconds; ShowIconDialog adds an icon, button labels and a bool
 * result.
 */
using System.Threading.Tasks;
using Syrovex.Core;

namespace Syrovex.Services
{
    public interface IDynamicAlertService
    {
        Task Display(string title, string message, int displayTimeSec = 5);

        Task<bool> ShowIconDialog(string title, string message, IconType iconType, bool isFaceRec = true,
            int displayTimeSec = 5, string acceptButton = "OK", string cancelButton = "");
    }
}
