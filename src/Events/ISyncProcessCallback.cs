/*
 * Lets a sync process push messages, page changes and progress updates to a listener.
 */
namespace Syrovex.Events
{
    public interface ISyncProcessCallback
    {
        void ShowMessage(string message);
        void MoveToNextPage(string pageName, string pageUrl);
        void ShowProgress(float progress, bool isProgressVisible);
    }
}
