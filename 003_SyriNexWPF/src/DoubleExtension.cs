/*
 * Markup extension that gives XAML a real Double rather than text for properties typed as object.
 */
using System.Windows.Markup;

namespace SyriNex.WPF;

public sealed class DoubleExtension(double value) : MarkupExtension
{
    public double Value { get; set; } = value;

    public override object ProvideValue(IServiceProvider sp) => Value;
}
