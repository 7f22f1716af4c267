/*
 * Declares a Width attached property whose accessors bypass its own storage: the getter reads a
 * framework element's ActualWidth, and the setter writes the new value into Width.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace SyriNex.WPF;

public class CryBasicWPFExtensions : DependencyObject
{

    #region Dependency Prop

    public static readonly DependencyProperty WidthProperty =
    DependencyProperty.RegisterAttached("Width", typeof(double),
        typeof(Extensions), new UIPropertyMetadata(0.0));
    #endregion
    
    #region Get / Set
    public static double GetWidth(DependencyObject obj)
    {
        // Elements that are not framework elements read as 0, and setting a value on them does
        // nothing.
        if(obj is not FrameworkElement el)
        {
            return 0;
        }

        return (double)el.GetValue(FrameworkElement.ActualWidthProperty);
    }
    
    public static void SetWidth(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if(obj is not FrameworkElement el)
        {
            return;
        }
        // e.NewValue is written without conversion, so it must already be a double or SetValue
        // throws.
        el.SetValue(FrameworkElement.WidthProperty, e.NewValue);
    }
    #endregion
}
