/*
 * Forwards subscribe and unsubscribe calls unchanged to the static Xamarin.Forms MessagingCenter,
 * with the sender type limited to reference types; an optional source limits delivery to that
 * sender.
 */
using Xamarin.Forms;

namespace Syrovex.Services
{
    public class MessagingCenterService : IMessagingCenterService {
        public void Subscribe<TSender>(object subscriber, string message, System.Action<TSender> callback, TSender source = default(TSender)) where TSender : class {
            MessagingCenter.Subscribe(subscriber, message, callback, source);
        }

        public void Unsubscribe<TSender>(object subscriber, string message) where TSender : class {
            MessagingCenter.Unsubscribe<TSender>(subscriber, message);
        }
    }
}
