using Syrovex.Models;

namespace Syrovex.Events
{
    /**
 * <p>Event callback class that traps the listview item tapped</p>
 */
    public interface IListItemTappedCallback
    {
        /// <summary>
        /// Separates a tap on the row from a tap on the operative's photo.
        /// </summary>
        void OnListItemClicked(OperativeDetailModel itemModel);
        void OnUserImageClicked(OperativeDetailModel itemModel);
    }
}
