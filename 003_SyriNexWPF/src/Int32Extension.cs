/*
 * Markup extension that gives XAML a real Int32 rather than the text "5" for properties typed as
 * object.
 */
using System.Windows.Markup;

namespace SyriNex.WPF;

public sealed class Int32Extension(int value) : MarkupExtension
{
    public int Value { get; set; } = value;

    public override object ProvideValue(IServiceProvider sp) => Value;
}
