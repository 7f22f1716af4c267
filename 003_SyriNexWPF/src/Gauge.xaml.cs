/*
 * Draws a semicircular gauge with a needle. On resize, UserControl_SizeChanged places the arc
 * points from the width and the first row's height. It then calls UpdateValue, which rotates the
 * needle, and UpdateTextPos, which moves the labels. Changes to Min, Value or Max rerun
 * UpdateValue, and label binding updates rerun UpdateTextPos.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.CodeDom.Compiler;

namespace SyriNex.WPF;

public partial class Gauge : UserControl
{
    public static DependencyProperty MinProperty = DependencyProperty.Register(nameof(Min), typeof(double), typeof(Gauge), new PropertyMetadata(0.0, (d, e) => (d as Gauge).UpdateValue()));
    public static DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(Gauge), new PropertyMetadata(50.0, (d, e) => (d as Gauge).UpdateValue()));
    public static DependencyProperty MaxProperty = DependencyProperty.Register(nameof(Max), typeof(double), typeof(Gauge), new PropertyMetadata(100.0, (d, e) => (d as Gauge).UpdateValue()));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Min { get => (double)GetValue(MinProperty); set => SetValue(MinProperty, value); }
    public double Max { get => (double)GetValue(MaxProperty); set => SetValue(MaxProperty, value); }

    public Gauge()
    {
        InitializeComponent();
    }

    private void UpdateValue()
    {
        // Clamping sets Value again, which re-enters this method through the property callback and
        // draws with the clamped value. The return prevents drawing twice. With Max 100, setting
        // 130 stores 100 and the needle is drawn at +90 degrees.
        if (Min > Max) return;
        if (Value > Max)
        {
            Value = Max;
            return;
        }
        if (Value < Min)
        {
            Value = Min;
            return;
        }

        GaugeLine.StartPoint = new Point(ActualWidth * 0.5, GaugePathFigure.StartPoint.Y);
        // The needle starts at the horizontal center and points straight up, with a length of half
        // the arc's width.
        GaugeLine.EndPoint = new Point(GaugeLine.StartPoint.X, GaugePathFigure.StartPoint.Y - (GaugeTopArcElement.Point.X - GaugePathFigure.StartPoint.X) * 0.5);
        // The value fraction maps to -90 through +90 degrees. For example, Min 0, Max 200 and
        // Value 50 give 180 × 0.25 − 90 = −45 degrees.
        GaugeLineRotateTransform.Angle = 180 * ((Value - Min) / (Max - Min)) - 90;
    }

    private void UpdateTextPos()
    {
        // The synchronous Invoke lets queued higher-priority work such as layout run first, so the
        // DesiredSize values read below match the current text.
        this.Dispatcher.Invoke(() =>
        {
            // This forces an update on the item layout
        }, System.Windows.Threading.DispatcherPriority.Render);

        // Subtracting half the text width centers the value label under the needle's base.
        ValueTextBlockTranslate.X = GaugeLine.StartPoint.X - ValueTextBlock.DesiredSize.Width * 0.5;
        ValueTextBlockTranslate.Y = GaugeLine.StartPoint.Y;

        // Subtracting the label width right-aligns the max label to the arc's right end.
        MaxTextBlockTranslate.X = GaugeTopArcElement.Point.X - MaxTextBlock.DesiredSize.Width;
        MaxTextBlockTranslate.Y = GaugeTopArcElement.Point.Y;
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.ActualWidth == double.NaN || GridFirstRowDefinition.ActualHeight == double.NaN) return;

        double maxHeight = GridFirstRowDefinition.ActualHeight;
        double offset = 10 + ValueTextBlock.DesiredSize.Height;
        double scale = maxHeight - (ValueTextBlock.FontSize * 2);

        if (this.ActualWidth >= maxHeight)
        {
            // For a wide control the arc is inset so its half-width is about the row height. For
            // example, width 300 and row height 100 add 150 − min(150, 100) = 50 to the base
            // offset.
            offset = (((this.ActualWidth * 0.5) - Math.Min(this.ActualWidth * 0.5, Math.Max(10, maxHeight))) + offset);
        }

        GaugeTopArcElement.Point = new Point(this.ActualWidth - offset, scale);

        GaugePathFigure.StartPoint = new Point(offset, scale);

        // The inner arc and the two line segments sit 5 pixels inside the outer ends, giving the
        // gauge band its thickness.
        GaugeBottomArcElement.Point = new Point(GaugePathFigure.StartPoint.X + 5, GaugePathFigure.StartPoint.Y);

        GaugeRightLineElement.Point = new Point(GaugeTopArcElement.Point.X - 5, GaugePathFigure.StartPoint.Y);

        GaugeLeftLineElement.Point = new Point(GaugeBottomArcElement.Point.X - 5, GaugePathFigure.StartPoint.Y);

        UpdateValue();

        MinTextBlockTranslate.X = GaugePathFigure.StartPoint.X;
        MinTextBlockTranslate.Y = GaugePathFigure.StartPoint.Y;

        UpdateTextPos();

        // The rotation pivot is the needle's base: half the path width, and the start's Y as a
        // fraction of the row height.
        GaugeLinePath.RenderTransformOrigin = new Point(0.5, GaugeLine.StartPoint.Y / GridFirstRowDefinition.ActualHeight);
    }

    private void ValueTextBlock_TargetUpdated(object sender, DataTransferEventArgs e)
    {
        UpdateTextPos();
    }

    private void MaxTextBlock_TargetUpdated(object sender, DataTransferEventArgs e)
    {
        UpdateTextPos();
    }
}
