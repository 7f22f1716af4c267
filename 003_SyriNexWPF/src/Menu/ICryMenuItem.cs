/*
 * Contract for a titled, selectable menu item that raises a routed Pressed event.
 */
using System.Windows;

namespace SyriNex.WPF.Menu
{
    public interface ICryMenuItem
    {
        string Title {get;set;}
        bool Selected {get;set;}
        event RoutedEventHandler Pressed;
    }
}
