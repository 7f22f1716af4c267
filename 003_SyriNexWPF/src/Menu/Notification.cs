/*
 * Declares the callback signature for a notification button click, passing that Notification.
 */
namespace SyriNex.WPF.Menu {

    public delegate void NotificationButtonClicked(Notification xNotification);
}
