/*
 * Holds app-wide default brushes, a corner radius and one DefaultStyle instance. The fields are
 * public and can be reassigned. Every element using one of these brushes shares that single
 * instance, so changing its Color changes all of them.
 */
using System.Windows;
using System.Windows.Media;

namespace SyriNex.WPF.Styles;

public static class StaticValues
{
    /// <summary>
    /// Created once, when the class is first used.
    /// </summary>
    public static DefaultStyle DefaultStyle { get; } = new DefaultStyle();

    public static Brush BorderDefaultColor = new SolidColorBrush(Color.FromRgb(133,133,133));
    public static Brush BorderHighlightDefaultColor = new SolidColorBrush(Color.FromRgb(100,100,100));
    public static Brush BorderPressedDefaultColor = new SolidColorBrush(Color.FromRgb(43,43,43));
    public static Brush BackgroundDefaultColor = new SolidColorBrush(Colors.Transparent);
    public static Brush BackgroundHighlightDefaultColor = new SolidColorBrush(Color.FromRgb(117,117,117));
    public static Brush BackgroundPressedDefaultColor = new SolidColorBrush(Color.FromRgb(53,53,53));
    public static Brush FocusDefaultColor = new SolidColorBrush(Colors.SteelBlue);
    public static CornerRadius DefaultCornerRadius = new CornerRadius(0);
}
