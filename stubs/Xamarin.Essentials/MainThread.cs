// Stands in for Xamarin.Essentials MainThread: runs through Xamarin.Forms Device, i.e. the host's UI thread.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);

        /// <summary>Runs at once when already on the main thread.</summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) =>
            Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(funcTask) : funcTask();
    }
}
