/*
 * Turns keyboard notifications on and off through a start and stop pair.
 */
namespace Syrovex.Services
{
    public interface IKeyboardNotificationProvider
    {
        void StartNotifying();
        void StopNotifying();
    }
}
