/*
 * NFC availability and enabled flags, along with start, stop and restart of the listener.
 */
namespace Syrovex.Services.Nfc
{
    public interface INfcService
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        void StartListener();
        void StopListener();
        void RestartListener();
    }
}
