/*
 * Hosts a canvas chart built from three inputs that this control exposes: the Values list, the
 * shared Settings object and the XVals map from slot to pixel. Property setters and the canvas
 * resize handler update Settings, rebuild the slot map and raise change notifications, so anything
 * bound to these inputs can recompute. Points are clamped to the settings' range as they are
 * added. Mouse movement reads the X positions that geometry computation wrote back onto each point
 * to find the segment under the cursor, then fills the tooltip and moves the hover line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SyriNex.WPF;

public partial class GenGraphV2 : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Starts with an empty handler, so the event is never null.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (d, e) => { };

    /// <summary>
    /// Raises PropertyChanged on the application dispatcher. A call from another thread blocks on a
    /// Background-priority Invoke of itself and then returns, so handlers always run on the UI
    /// thread.
    /// </summary>
    private void Changed([CallerMemberName] string member = "")
    {
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.Invoke(() => Changed(member),
                System.Windows.Threading.DispatcherPriority.Background);
            return;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member));
    }

    /// <summary>
    /// Shared with geometry computation, which reads the range and size from it and writes ZeroPath
    /// and AvgPath back. The defaults cap values at +100 and -100.
    /// </summary>
    public GenGraphV2Settings Settings { get; } = new(+100, -100);

    private List<GenGraphPoint> _values = [];

    /// <summary>
    /// SetValues replaces the whole list, which raises the notification. SetValue appends in place
    /// and raises none.
    /// </summary>
    public List<GenGraphPoint> Values
    {
        get => _values;
        private set
        {
            _values = value;
            Changed();
        }
    }

    /// <summary>
    /// Changing the entry count changes the slot spacing, so the X map is rebuilt after the
    /// notification.
    /// </summary>
    public int MaxEntries
    {
        get => Settings.MaxEntries;
        set
        {
            Settings.MaxEntries = value;
            Changed();
            this._AdaptXDic();
        }
    }

    public bool ShowZero
    {
        get => Settings.ShowZero;
        set
        {
            Settings.ShowZero = value;
            Changed();
            this._AdaptXDic();
        }
    }

    public bool ShowAvg
    {
        get => Settings.ShowAvg;
        set
        {
            Settings.ShowAvg = value;
            Changed();
            this._AdaptXDic();
        }
    }

    /// <summary>
    /// Maps each slot index from 0 to MaxEntries-1 to its pixel X across the canvas width. It is
    /// always replaced and never edited in place.
    /// </summary>
    private Dictionary<int, float> _dicXValues = [];

    public Dictionary<int, float> XVals => this._dicXValues;

    public GenGraphV2()
    {
        this.InitializeComponent();

        // The control is its own binding source.
        DataContext = this;

        ToolTip toolTip = new()
        {
                Content = string.Empty,
        };
        GraphCanvas.ToolTip = toolTip;
        toolTip.Placement = PlacementMode.Relative;
        toolTip.HorizontalOffset = 15;
        toolTip.VerticalOffset = 15;
        // Keeps the tooltip open for as long as the pointer stays on the canvas.
        ToolTipService.SetShowDuration(GraphCanvas, int.MaxValue);

        this.Loaded += this._GenGraphV2_Loaded;
    }

    #region Structure

    /// <summary>
    /// Unsubscribes first, so the slot map is built on the first load only.
    /// </summary>
    private void _GenGraphV2_Loaded(object sender, RoutedEventArgs e)
    {
        this.Loaded -= this._GenGraphV2_Loaded;

        this._AdaptXDic();
    }

    #endregion

    /// <summary>
    /// Clamps OriginValue into [MinValue, MaxValue] before storing it. With the default range, 150
    /// becomes 100 and -250 becomes -100.
    /// </summary>
    public void SetValue(GenGraphPoint point)
    {
        point.Value = Math.Max(Math.Min(Settings.MaxValue, point.OriginValue), Settings.MinValue);
        Values.Add(point);
    }
    public void SetValues(IEnumerable<GenGraphPoint> points)
    {
        if(points == null)
            return;

        // Sets Value on the caller's point objects, then copies them into a new list that replaces
        // Values. A null sequence leaves Values unchanged.
        var list = points.ToList();
        foreach (var point in list)
        {
            point.Value = Math.Max(Math.Min(Settings.MaxValue, point.OriginValue), Settings.MinValue);
        }
        Values = list;
    }

    #region tooltip

    private void _DrawToolTip()
    {
        var c = Mouse.GetPosition(GraphCanvas);
        if (c.X < 0 || c.X > GraphCanvas.ActualWidth || c.Y < 0 || c.Y > GraphCanvas.ActualHeight)
            return;
        // While left Ctrl is held, the tooltip shows the nearest point's raw value. Otherwise it
        // shows a value interpolated between the two points around the cursor.
        var ctrlHeld = Keyboard.IsKeyDown(Key.LeftCtrl);

        List<GenGraphPoint> hoverLeftPoints = [];
        List<GenGraphPoint> hoverRightPoints = [];
        var tipValue = (ToolTip)GraphCanvas.ToolTip;

        var leftPoint = new GenGraphPoint(0);
        var rightPoint = new GenGraphPoint(0);
        // Relies on Values being in ascending X order, which holds because slots are assigned by
        // index. leftPoint ends as the last point at or before the cursor and rightPoint as the
        // first point at or after it. When no point qualifies on one side, the point found on
        // the other side stands for both.
        bool leftFound = false, rightFound = false;
        foreach (GenGraphPoint point in Values)
        {
            if (point.X <= c.X)
            {
                leftPoint = point;
                leftFound = true;
            }

            if (point.X >= c.X)
            {
                rightPoint = point;
                rightFound = true;
                break;
            }
        }
        if (!leftFound)
            leftPoint = rightPoint;
        if (!rightFound)
            rightPoint = leftPoint;

        if (!ctrlHeld)
        {
            hoverLeftPoints.Add(leftPoint);
            hoverRightPoints.Add(rightPoint);
        }
        else
        {
            // Picks the nearer neighbour, and a tie goes right. With left X 100, right X 140 and
            // the cursor at 125, half the gap is 20 and the right point is 15 away, so the right
            // point wins.
            if (((rightPoint.X - leftPoint.X) / 2) >= (rightPoint.X - c.X))
            {
                hoverLeftPoints.Add(rightPoint);
            }
            else
            {
                hoverLeftPoints.Add(leftPoint);
            }
        }

        tipValue = (ToolTip)GraphCanvas.ToolTip;
        tipValue.PlacementRectangle = new Rect(c.X, c.Y, 0, 0);

        var content = "";
        if (!ctrlHeld)
        {
            for (var index = 0; index < hoverLeftPoints.Count; index++)
            {
                var leftPoint2 = hoverLeftPoints[index];
                var rightPoint2 = hoverRightPoints[index];

                var width = rightPoint2.X - leftPoint2.X;
                var deltaY = rightPoint2.Value - leftPoint2.Value;
                var xPos = c.X - (double)leftPoint2.X;

                // For a falling segment the distance is measured from the right end, so
                // interpolation always climbs from the lower value.
                if (deltaY < 0)
                {
                    deltaY *= -1;
                    xPos = (xPos - width) * -1;
                }

                // Example: left value 10 at X 100, right value 30 at X 140 and the cursor at 110
                // give 20 * 10/40 + 10 = 15. With the two values swapped, xPos becomes 30 and the
                // result is 25.
                double value = width == 0 ? (double)leftPoint2.Value : deltaY * (xPos / (double)width) +
                               (double)Math.Min(leftPoint2.Value, rightPoint2.Value);

                content +=
                    $"{leftPoint2.TimeStamp} - {rightPoint2.TimeStamp}{Environment.NewLine}{value.ToString("#0.00")}{(index == hoverLeftPoints.Count - 1 ? "" : Environment.NewLine)}";
            }
        }
        else
        {
            for (var i = 0; i < hoverLeftPoints.Count; i++)
            {
                var p = hoverLeftPoints[i];
                content +=
                    $"{p.TimeStamp}{Environment.NewLine}{p.Value.ToString("#0.00")} (Uncapped: {p.OriginValue}){(i == hoverLeftPoints.Count - 1 ? "" : Environment.NewLine)}";
            }
        }

        tipValue.Content = content;

        if (!ctrlHeld)
        {
            MouseDashPath.X1 = c.X;
            MouseDashPath.Y1 = 0;
            MouseDashPath.X2 = c.X;
            MouseDashPath.Y2 = GraphCanvas.ActualHeight;
        }
        else
        {
            if (hoverLeftPoints.Count > 0)
            {
                // The hover line snaps to the chosen point instead of following the cursor.
                MouseDashPath.X1 = hoverLeftPoints.First().X;
                MouseDashPath.Y1 = 0;
                MouseDashPath.X2 = hoverLeftPoints.First().X;
                MouseDashPath.Y2 = GraphCanvas.ActualHeight;
            }
        }
    }

    #endregion

    private void _AdaptXDic()
    {
        this._dicXValues = [];
        // Spaces the slots evenly, so the first sits at 0 and the last at the full width: a width
        // of 480 with 25 entries gives 20 px per slot. The divisor is at least 1, so a single
        // entry sits at 0, and a zero or negative count leaves the map empty.
        var num = (float)Settings.CanvasWidth / Math.Max(Settings.MaxEntries - 1, 1);
        for (var index = 0; index < Settings.MaxEntries; index++)
            this._dicXValues[index] = Math.Min(num * index, (float)Settings.CanvasWidth);

        // The new dictionary instance and this notification together let bindings see the change.
        Changed(nameof(this.XVals));
    }
    #region UI

    private void GraphCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Skips events that would not change the stored size, so the recomputation runs only on a
        // real resize.
        if (e.NewSize == new Size(Settings.CanvasWidth, Settings.CanvasHeight) ||
            e.PreviousSize == e.NewSize)
            return;

        Settings.CanvasHeight = e.NewSize.Height;
        Settings.CanvasWidth = e.NewSize.Width;

        _AdaptXDic();
        // Raising Values makes anything bound to it recompute the geometry for the new size.
        Changed(nameof(Values));
    }

    private void GraphCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        _DrawToolTip();
        base.OnMouseMove(e);
    }

    private void GraphCanvas_MouseEnter(object sender, MouseEventArgs e)
    {
        // The hover line shows only while the pointer is over the canvas.
        this.MouseDashPath.Visibility = Visibility.Visible;
        base.OnMouseEnter(e);
    }

    private void GraphCanvas_MouseLeave(object sender, MouseEventArgs e)
    {
        this.MouseDashPath.Visibility = Visibility.Collapsed;
        base.OnMouseLeave(e);
    }

    #endregion
}

/// <summary>
/// Holds the value range, the visible entry count and the canvas size that geometry computation
/// reads. It also holds ZeroPath and AvgPath, which that computation writes back as pixel Y
/// positions. Every setter goes through SetProperty of the base model.
/// </summary>
public class GenGraphV2Settings : CryBaseModel
{
    float _maxValue;

    public float MaxValue
    {
        get => _maxValue;
        set => SetProperty(ref _maxValue, value);
    }

    float _minValue;

    public float MinValue
    {
        get => _minValue;
        set => SetProperty(ref _minValue, value);
    }

    /// <summary>
    /// Sets the number of slots across the canvas; points older than that are not drawn.
    /// </summary>
    int _maxEntries = 25;

    public int MaxEntries
    {
        get => _maxEntries;
        set => SetProperty(ref _maxEntries, value);
    }

    double _canvasWidth;

    public double CanvasWidth
    {
        get => _canvasWidth;
        set => SetProperty(ref _canvasWidth, value);
    }

    double _canvasHeight;

    public double CanvasHeight
    {
        get => _canvasHeight;
        set => SetProperty(ref _canvasHeight, value);
    }

    float _zeroPath;

    public float ZeroPath
    {
        get => _zeroPath;
        set => SetProperty(ref _zeroPath, value);
    }

    bool _showZero = true;

    public bool ShowZero
    {
        get => _showZero;
        set => SetProperty(ref _showZero, value);
    }

    float _avgPath;

    public float AvgPath
    {
        get => _avgPath;
        set => SetProperty(ref _avgPath, value);
    }

    bool _showAvg = true;

    public bool ShowAvg
    {
        get => _showAvg;
        set => SetProperty(ref _showAvg, value);
    }

    public GenGraphV2Settings(float maxValue = +100, float minValue = -100)
    {
        MaxValue = maxValue;
        MinValue = minValue;
    }
}
