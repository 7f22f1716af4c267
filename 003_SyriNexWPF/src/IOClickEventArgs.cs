/*
 * Click event data that wraps the routed arguments. CtrlPressed stays false when the one-argument
 * constructor is used, and handlers may set Cancel.
 */
using System.Windows;

namespace SyriNex.WPF;

public class IOClickEventArgs : EventArgs
{
    public RoutedEventArgs BaseArgs { get; private set; }

    public bool CtrlPressed { get; private set; }

    public bool Cancel {get;set;}

    public IOClickEventArgs(RoutedEventArgs baseArgs)
    {
        BaseArgs = baseArgs;
    }

    public IOClickEventArgs(RoutedEventArgs baseArgs, bool ctrlPressed) : this(baseArgs)
    {
        CtrlPressed = ctrlPressed;
    }
}
