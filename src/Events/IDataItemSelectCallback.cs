namespace Syrovex.Events
{
    /**
 * <p>Event callback for database data item selection</p>
 */

    public interface IDataItemSelectCallback<T>
    {
        /// <summary>
        /// Receives the selected item or an error with a title and message.
        /// </summary>
        void OnSelectedItem(T item);
        void OnError(string title, string msg);
    }
}
