/*
 * Lets a ListView run an ICommand when an item is tapped: setting the attached property hooks the
 * list's ItemTapped event, and each tap looks the command up again and executes it with the tapped
 * item as its parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Syrovex.Events
{
    public static class ItemTappedAttached
    {
        /// <summary>
        /// Registered under the name Command with ListView as the declaring type; the change
        /// callback fires whenever a different value is set.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
                   BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ListView),
                       null, BindingMode.OneWay, null, OnItemTappedChanged);

        public static ICommand GetItemTapped(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(CommandProperty);
        }

        public static void SetItemTapped(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(CommandProperty, value);
        }

        public static void OnItemTappedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = bindable as ListView;
            if (listView != null)
            {
                // Removing before adding keeps a single handler attached even when the command is
                // replaced several times.
                listView.ItemTapped -= OnItemTapped;
                listView.ItemTapped += OnItemTapped;
            }
        }

        private static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = sender as ListView;
            // The command is read on each tap, so a replaced or cleared command takes effect
            // without resubscribing; a null command or CanExecute false skips the tap.
            var command = GetItemTapped(listView);
            if (command != null && command.CanExecute(e.Item))
            {
                command.Execute(e.Item);
            }
        }
    }
}
