/*
 * Subscribe and unsubscribe by subscriber and message name; TSender must be a class, which allows
 * source to default to null.
 */
using System;

namespace Syrovex.Services
{
    public interface IMessagingCenterService
    {
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null)
            where TSender : class;

        void Unsubscribe<TSender>(object subscriber, string message)
            where TSender : class;
    }
}
