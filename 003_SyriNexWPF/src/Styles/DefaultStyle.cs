/*
 * Exposes a default border brush and margin as dependency properties, so bindings can read them
 * and each instance can override them. An unset instance falls back to the metadata defaults,
 * which are single objects shared by every instance.
 */
using System.Windows;
using System.Windows.Media;

namespace SyriNex.WPF.Styles;

public class DefaultStyle : CryBaseModel
{

    public static DependencyProperty BorderDefaultColorProperty = DependencyProperty.Register("BorderDefaultColor", typeof(Brush),
    typeof(DefaultStyle), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(133,133,133))));

    public Brush BorderDefaultColor {
        get => (Brush)GetValue(BorderDefaultColorProperty);
        set => SetValue(BorderDefaultColorProperty, value);
    }

    public static DependencyProperty DefaultMarginProperty = DependencyProperty.Register("DefaultMargin", typeof(Thickness),
    typeof(DefaultStyle), new PropertyMetadata(new Thickness(3)));

    public Thickness DefaultMargin {
        get => (Thickness)GetValue(DefaultMarginProperty);
        set => SetValue(DefaultMarginProperty, value);
    }
}
