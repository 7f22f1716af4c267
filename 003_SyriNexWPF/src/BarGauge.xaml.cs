/*
 * Draws a vertical bar that grows from the bottom of BarCanvas, treating Value as a percentage of
 * the canvas height. The bar is recomputed when Value changes and when the control is resized.
 */
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;

namespace SyriNex.WPF;

public partial class BarGauge : UserControl
{
    public static DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(BarGauge), new PropertyMetadata(""));
    public static DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(BarGauge), new PropertyMetadata(0.0, (d, e) => (d as BarGauge).UpdateBar()));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

    public BarGauge()
    {
        InitializeComponent();
    }

    public void UpdateBar()
    {
        // For example, a canvas 200 high and Value 25 give a bar 50 high with its top at 150, so
        // the bar rests on the bottom edge.
        BarRect.Height = BarCanvas.ActualHeight * (Value / 100.0);
        Canvas.SetTop(BarRect, BarCanvas.ActualHeight - BarRect.Height);
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateBar();
    }
}
