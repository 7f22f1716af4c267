/*
 * Plots one or more numeric series as polylines on a canvas inside a WPF user control, with
 * current, average, zero, min and max labels and a hover tooltip. AddEntry clamps each value into
 * the MinValue..MaxValue range and turns it into a canvas Y in _CalcValueAndY. DrawGraph then
 * places the labels, spreads that series' points right-aligned along X and rebuilds its Path. Each
 * series is a list of the nested Point class stored under an int key in m_diclxGraphPoints, and
 * its Path on GraphCanvas is found through a Tag holding the same key. Changes to the range, the
 * entry count, the canvas size or the rule remap the stored points in place, and the tooltip reads
 * the X positions written by the last draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for GenGraph.xaml
    /// </summary>
    public partial class GenGraph : UserControl
    {

        /// <summary>
        /// Registers MaxEntries with a default of 10: the number of horizontal slots, and the
        /// length each series is trimmed to as entries arrive.
        /// </summary>
        public static DependencyProperty MaxEntriesProperty = DependencyProperty.Register("MaxEntries", typeof(int), typeof(GenGraph), new PropertyMetadata(10, new PropertyChangedCallback(_MaxEntriesChanged)));
        public int MaxEntries { get => (int)GetValue(MaxEntriesProperty); set => SetValue(MaxEntriesProperty, value); }

        /// <summary>
        /// Resizes every series to the new count and keeps the newest points at the tail: [a,b,c]
        /// resized to 5 becomes [0,0,a,b,c] with zero-valued padding points, and [a,b,c,d,e]
        /// resized to 3 becomes [c,d,e]. The dictionary is indexed by the loop counter, so series
        /// keys must be 0..Count-1. No redraw happens here.
        /// </summary>
        private static void _MaxEntriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not GenGraph gt)
                return;

            for (int sTmp = 0; sTmp < gt.m_diclxGraphPoints.Count; sTmp++)
            {
                List<Point> xNewList = new List<Point>((int)e.NewValue);

                for (int i = 0; i < (int)e.NewValue; i++)
                    xNewList.Add(new Point(0, 0, 0));

                var xWorkList = gt.m_diclxGraphPoints[sTmp];

                // rw counts down from the shared length and copies the rw-th-from-last old point
                // into the rw-th-from-last new slot, which keeps the order.
                for (int rw = Math.Min(xWorkList.Count, xNewList.Count); rw > 0; rw--)
                {
                    xNewList[xNewList.Count - rw] = xWorkList[xWorkList.Count - rw];
                }

                gt.m_diclxGraphPoints[sTmp] = xNewList;
            }
        }

        /// <summary>
        /// MaxValue (default 5) and MinValue (default 0) bound the plotted range, and both share
        /// one change callback.
        /// </summary>
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(GenGraph), new PropertyMetadata(5.0, new PropertyChangedCallback(_MinMaxValueChanged)));
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(GenGraph), new PropertyMetadata(0.0, new PropertyChangedCallback(_MinMaxValueChanged)));
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }

        /// <summary>
        /// Reclamps and remaps every stored point against the new range and then redraws each
        /// series, so older points follow the new scale. AddEntry and UpdateGraph rely on this
        /// callback whenever they assign a bound that differs from the current one.
        /// </summary>
        private static void _MinMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not GenGraph gt)
                return;

            if (e.NewValue == e.OldValue)
                return;

            for (int sTmp = 0; sTmp < gt.m_diclxGraphPoints.Count; sTmp++)
            {
                var xPoints = gt.m_diclxGraphPoints[sTmp];

                for (int i = 0; i < xPoints.Count; i++)
                    gt._CalcValueAndY(xPoints[i]);

                gt.DrawGraph(sTmp);
            }

            gt.DrawYValues();
        }

        /// <summary>
        /// Floors for automatic range adjustment: MaxValue is never set below _dMaxVisibleValue,
        /// and MinValue is never set above _dMinVisibleValue.
        /// </summary>
        private double _dMaxVisibleValue = 5.0;
        /// <summary>
        /// Digits passed to Math.Round for the average label.
        /// </summary>
        public int AvgDecimalPoints = 3;

        /// <summary>
        /// The setter runs through Dispatcher.Invoke so it can be called from a non-UI thread. It
        /// shows or hides the average label and its dashed line together, then resizes the value
        /// column.
        /// </summary>
        public bool ShowAvg
        {
            get => _bShowAvg;
            set
            {
                Dispatcher.Invoke(() => {
                    if (value)
                    {
                        this.AvgLabel.Visibility = Visibility.Visible;
                        this.AvgValueDashPath.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.AvgLabel.Visibility = Visibility.Collapsed;
                        this.AvgValueDashPath.Visibility = Visibility.Collapsed;
                    }

                    _bShowAvg = value;
                    CheckColumnVisibility();
                });
            }
        }

        private bool _bShowMax = false;
        /// <summary>
        /// Same pattern as ShowAvg, but only MaxLabel is toggled.
        /// </summary>
        public bool ShowMax
        {
            get => _bShowMax;
            set
            {
                MaxLabel.Dispatcher.Invoke(() =>
                {
                    MaxLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                    _bShowMax = value;
                    CheckColumnVisibility();
                });
            }
        }

        private bool _bShowMin = false;
        public bool ShowMin
        {
            get => _bShowMin;
            set {
                MinLabel.Dispatcher.Invoke(() =>
                {
                    MinLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                    _bShowMin = value;
                    CheckColumnVisibility();
                });
            }
        }

        private double _dMinVisibleValue = 0;

        /// <summary>
        /// Running extremes of the raw OriginValue, updated by _CalcValueAndY. Both start at 0 and
        /// only widen, so LowestValue never rises above 0 and HighestValue never falls below 0.
        /// Points dropped from a series do not shrink them.
        /// </summary>
        public double LowestValue { get; private set; }
        public double HighestValue { get; private set; }

        /// <summary>
        /// Set through SetRule; AutoAdjustMinMax is the only flag tested here.
        /// </summary>
        public GraphEvaluationRule EvaluationRule { get; private set; }

        private bool _bShowAvg = true;

        /// <summary>
        /// Series lists keyed by index. Point is a class, so _CalcValueAndY and DrawGraph change
        /// the entries in place.
        /// </summary>
        private Dictionary<int, List<Point>> m_diclxGraphPoints = new Dictionary<int, List<Point>>();

        /// <summary>
        /// Pixel spacing between adjacent points, recomputed by each DrawGraph.
        /// </summary>
        private double m_dCurrentP;

        private bool bUpdating = false;

        /// <summary>
        /// Series whose newest point drives CurLabel and CurrentValueDashPath. It defaults to 0 and
        /// changes only through AddSeries.
        /// </summary>
        private int m_iSeriesToFitCurVal = 0;

        /// <summary>
        /// A single ToolTip is attached to the canvas and reused; _DrawToolTip replaces its content
        /// and placement rectangle. The Int32.MaxValue show duration keeps it open for as long as
        /// the pointer hovers.
        /// </summary>
        public GenGraph()
        {
            InitializeComponent();

            ToolTip xToolTip = new ToolTip()
            {
                Content = ""
            };
            GraphCanvas.ToolTip = xToolTip;

            xToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            xToolTip.HorizontalOffset = 15;
            xToolTip.VerticalOffset = 15;

            ToolTipService.SetShowDuration(GraphCanvas, Int32.MaxValue);

            // Mapping to Y reads GraphCanvas.ActualHeight, which is only known after layout, so
            // every point is remapped once the control has loaded.
            Loaded += GenGraph_Loaded;
        }

        private void GenGraph_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Stores the rule and remaps all points, so an enabled AutoAdjustMinMax takes effect at
        /// once.
        /// </summary>
        public void SetRule(GraphEvaluationRule xRule)
        {
            this.EvaluationRule = xRule;
            UpdateGraph();
        }

        /// <summary>
        /// The new series takes key Count. The path call passes Count-1 because the first call has
        /// already added the list: with series 0 and 1, both calls target 2. If AddEntry created a
        /// higher key earlier, Count can equal an existing key, and that series is reused.
        /// </summary>
        public void AddSeries(Brush xFill = null, Brush xStroke = null, bool bFitCurrentValToThisSeries = false)
        {
            var xPoints = FindOrCreateSeries(m_diclxGraphPoints.Count);
            var xPath = FindOrCreatePath(m_diclxGraphPoints.Count - 1);

            if (xFill != null)
                xPath.Fill = xFill;
            if (xStroke != null)
                xPath.Stroke = xStroke;
            
            // Makes this series the one whose newest value gets the current label and dashed line.
            if(bFitCurrentValToThisSeries)
                m_iSeriesToFitCurVal = m_diclxGraphPoints.Count - 1;


        }

        /// <summary>
        /// Appends one value, creating the series if needed. A full list drops its oldest point
        /// first, so the length stays at MaxEntries. The timestamp defaults to the current time.
        /// </summary>
        public void AddEntry(double dValue, int iSeries = 0, DateTime? xTimestamp = null)
        {
            var xPoints = FindOrCreateSeries(iSeries);

            if (xPoints.Count >= MaxEntries)
                xPoints.RemoveAt(0);

            Point xP = new Point()
            {
                OriginValue = dValue,
                X = 0,
                TimeStamp = xTimestamp ?? DateTime.Now
            };
            
            // Value and Y are computed against the current range; if auto-adjust then changes the
            // range, the property callback remaps this point again.
            _CalcValueAndY(xP);

            xPoints.Add(xP);

            // The range reaches 10% past the extremes but never inside the floors: HighestValue 10
            // gives MaxValue 11, HighestValue 3 gives 3.3, which is raised to 5, and LowestValue
            // -2 gives MinValue -2.2.
            if(EvaluationRule.HasFlag(GraphEvaluationRule.AutoAdjustMinMax))
            {
                double dOldMin = MinValue, dOldMax = MaxValue;
                MinValue = Math.Min(LowestValue*1.1, _dMinVisibleValue);
                MaxValue = Math.Max(HighestValue*1.1, _dMaxVisibleValue);

                // A changed bound has already fired _MinMaxValueChanged, which redrew every
                // series, so drawing is skipped. If neither bound changed, no callback ran and the
                // draw below is needed.
                if (MinValue != dOldMin || MaxValue != dOldMax)
                    return;
            }

            DrawGraph(iSeries);
        }

        /// <summary>
        /// Adds every value as the single-value overload does, but checks the range and draws only
        /// once at the end. When given, axTimestamps must be at least as long as adValues.
        /// </summary>
        public void AddEntry(double[] adValues, int iSeries = 0, DateTime[] axTimestamps = null)
        {
            var xPoints = FindOrCreateSeries(iSeries);

            for (int i = 0; i < adValues.Length; i++)
            {
                if (xPoints.Count >= MaxEntries)
                    xPoints.RemoveAt(0);
                
                Point xP = new Point()
                {
                    OriginValue = adValues[i],
                    X = 0,
                    TimeStamp = axTimestamps != null ? axTimestamps[i] : DateTime.Now
                };

                _CalcValueAndY(xP);

                xPoints.Add(xP);
            }

            if (EvaluationRule.HasFlag(GraphEvaluationRule.AutoAdjustMinMax))
            {
                double dOldMin = MinValue, dOldMax = MaxValue;
                MinValue = Math.Min(LowestValue*1.1, _dMinVisibleValue);
                MaxValue = Math.Max(HighestValue*1.1, _dMaxVisibleValue);

                if (MinValue != dOldMin || MaxValue != dOldMax)
                    return;
            }

            DrawGraph(iSeries);
        }

        /// <summary>
        /// Rebuilds one series' Path and repositions the zero, current and average labels and
        /// lines. It throws if iSeries has no list. The zero and average elements are shared by all
        /// series, so they show whichever series was drawn last.
        /// </summary>
        private void DrawGraph(int iSeries)
        {
            try {
                if (m_diclxGraphPoints.Count == 0)
                    return;

                bUpdating = true;

                var xPoints = m_diclxGraphPoints[iSeries];
                if (xPoints.Count == 0)
                    return;

                Label? xLabelToMove;

                bool bInterfering;

                double dZeroLabelY = 0;

                double dAvgVal = 0;
                double dAvgY = 0;

                // Dispatcher processing is suspended while the label margins are set.
                using (var _ = this.Dispatcher.DisableProcessing())
                {
                    // Draw Zero-Value Line
                    if (MaxValue > 0 && 0 > MinValue)
                    {
                        // The zero line and label appear only when the range strictly spans zero.
                        ZeroLabel.Visibility = Visibility.Visible;

                        // Zero lies MaxValue units below the top: height 200 with range -5..5
                        // gives 200/10*5 = 100. The label is then nudged 25 px away from either
                        // edge, while dZeroLabelY keeps the exact line position.
                        double dZeroLabelPosY = dZeroLabelY = GraphCanvas.ActualHeight / (MaxValue - MinValue)*MaxValue;

                        if (dZeroLabelPosY < 25)
                            dZeroLabelPosY += 25;
                        else if (dZeroLabelPosY > GraphCanvas.ActualHeight - 30)
                            dZeroLabelPosY -= 25;

                        // Subtracting half the label height centres the label on its position.
                        ZeroLabel.Margin = new Thickness(0, dZeroLabelPosY - ZeroLabel.Height / 2, 0, 0);

                        // Interference check
                        (bInterfering, xLabelToMove) = InterfereWithLabel(InnerLabelGrid.Children, ZeroLabel);

                        if (bInterfering)
                        {

                            UpdateInterferedLabel(xLabelToMove, ZeroLabel);
                        }
                    }
                    else
                    {
                        ZeroLabel.Visibility = Visibility.Collapsed;
                        ZeroPath.Visibility = Visibility.Collapsed;
                    }

                        

                        // Cur
                        if (m_iSeriesToFitCurVal == iSeries)
                        {
                        // Shows the newest point's clamped value with two decimals.
                        this.CurLabel.Content = xPoints.Last().Value.ToString("#0.00");

                        double dCurValLabelY = xPoints.Last().Y - this.CurLabel.Height / 2;

                        // A negative position is raised in half-label steps until it is no longer
                        // negative. A position near the bottom, or that would overlap a shown
                        // MinLabel, moves up 25 px. A position that is not negative but lies
                        // within MaxLabel's height enters the first branch and stays where it is.
                        if (dCurValLabelY < 0 || (dCurValLabelY < MaxLabel.Height && ShowMax))
                        {
                            while (dCurValLabelY < 0)
                                dCurValLabelY += CurLabel.Height / 2;
                        }
                        else if (dCurValLabelY + this.CurLabel.Height > GraphCanvas.ActualHeight ||
                            dCurValLabelY + this.CurLabel.Height + this.MinLabel.Height > GraphCanvas.ActualHeight && ShowMin)
                            dCurValLabelY -= 25;

                        // A second half height is subtracted here: a point at Y 100 with a label
                        // 20 high gives a top margin of 80.
                        this.CurLabel.Margin = new Thickness(0, dCurValLabelY - this.CurLabel.Height / 2, 0, 0);

                        // Interference check
                        (bInterfering, xLabelToMove) = InterfereWithLabel(InnerLabelGrid.Children, CurLabel);

                        if (bInterfering)
                        {
                            UpdateInterferedLabel(xLabelToMove, CurLabel);
                        }
                        }

                        // Avg
                        if (ShowAvg)
                        {
                            // Avg
                            for (int i = 0; i < xPoints.Count; i++)
                            {
                                // Averages the clamped Value, not OriginValue, along with the
                                // pixel Y. Within one mapping Y is linear in Value, so the mean Y
                                // is where the mean value would be drawn.
                                dAvgVal += xPoints[i].Value;
                                dAvgY += xPoints[i].Y;
                            }
                            dAvgVal /= xPoints.Count;
                            dAvgY /= xPoints.Count;

                            // The label text is rounded to AvgDecimalPoints digits.
                            this.AvgLabel.Content = "Avg " + Math.Round(dAvgVal, AvgDecimalPoints);

                            double dAvgLabelY = dAvgY - AvgLabel.Height / 2;
                            // Uses the same 25 px edge nudge as the zero label.
                            if (dAvgLabelY < 25)
                                dAvgLabelY += 25;
                            else if (dAvgLabelY > GraphCanvas.ActualHeight - 30)
                                dAvgLabelY -= 25;

                            this.AvgLabel.Margin = new Thickness(0, dAvgLabelY - ZeroLabel.Height / 2, 0, 0);

                            // Interference check
                            (bInterfering, xLabelToMove) = InterfereWithLabel(InnerLabelGrid.Children, AvgLabel);

                            if (bInterfering)
                            {
                                UpdateInterferedLabel(xLabelToMove, AvgLabel);
                            }
                        }

                } // Dispatcher disabled block

                        // Blocks until an empty operation queued at Render priority has run, so
                        // queued higher-priority dispatcher work can finish before the canvas
                        // sizes are read. On the UI thread, Wait pumps a nested dispatcher frame.
                        Dispatcher.BeginInvoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render).Wait();

                        // The step is the width divided by MaxEntries, plus one: width 300 with 10
                        // entries gives 31.
                        m_dCurrentP = GraphCanvas.ActualWidth / MaxEntries + 1;
                        // Counts the empty slots. Points are right-aligned, so the newest sits
                        // rightmost: 4 points, 10 entries and width 300 give iDiff 6 and X values
                        // 186, 217, 248 and 279.
                        int iDiff = MaxEntries - xPoints.Count;

                        // The figure starts on the zero line when the range spans zero, and at the
                        // canvas bottom otherwise.
                        double dYP = GraphCanvas.ActualHeight;
                        if (MaxValue > 0 && 0 > MinValue)
                        {
                            dYP = GraphCanvas.ActualHeight / (MaxValue - MinValue);
                            dYP *= MaxValue;
                        }

                        // The figure is filled and closed only when MinValue is above 0.
                        var xPathFigure = new PathFigure { 
                            IsFilled = MinValue > 0,
                            IsClosed = MinValue > 0,
                            StartPoint = new System.Windows.Point(m_dCurrentP*iDiff, dYP)
                        };

                        for (int i = 0; i < xPoints.Count; i++) {
                            // X is capped at the canvas width: width 5 with 10 entries gives a
                            // step of 1.5 and a last slot at 13.5, which is capped to 5.
                            // _DrawToolTip later reads the X stored here.
                            xPoints[i].X = Math.Min(m_dCurrentP * (i + iDiff), GraphCanvas.ActualWidth);

                            xPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xPoints[i].X, xPoints[i].Y), true));
                        }

                        var pathGeometry = new PathGeometry(new PathFigure[] { xPathFigure } );

                        // Replaces the geometry of the Path tagged with this series, creating that
                        // Path if needed.
                        FindOrCreatePath(iSeries).Data = pathGeometry;

                        if (MaxValue > 0 && 0 > MinValue)
                        {
                            ZeroPath.Visibility = Visibility.Visible;
                            ZeroPath.X1 = 0;
                            // The line uses the exact zero position, not the nudged label
                            // position.
                            ZeroPath.Y1 = dZeroLabelY;
                            ZeroPath.X2 = GraphCanvas.ActualWidth;
                            ZeroPath.Y2 = dZeroLabelY;
                        }
                        else
                        {
                            ZeroPath.Visibility = Visibility.Collapsed;
                        }

                        if(ShowAvg)
                        {
                            AvgValueDashPath.X1 = 0;
                            AvgValueDashPath.Y1 = dAvgY;
                            AvgValueDashPath.X2 = GraphCanvas.ActualWidth;
                            AvgValueDashPath.Y2 = dAvgY;
                        }

                        if(m_iSeriesToFitCurVal == iSeries)
                        {
                            CurrentValueDashPath.X1 = 0;
                            // The current-value line runs across the canvas at the newest point's
                            // Y.
                            CurrentValueDashPath.Y1 = xPoints.LastOrDefault().Y;
                            CurrentValueDashPath.X2 = GraphCanvas.ActualWidth;
                            CurrentValueDashPath.Y2 = xPoints.LastOrDefault().Y;
                        }

                // Refreshes the hover text so it follows the new data.
                if (IsMouseOver)
                    _DrawToolTip();
            }
            catch
            {
                throw;
            }
            finally
            {
                bUpdating = false;
            }
        }

        /// <summary>
        /// Remaps every series. With AutoAdjustMinMax, drawing is left to the MinValue/MaxValue
        /// callback, which runs only when a computed bound differs from the current one; otherwise
        /// each series is drawn directly. The bounds are assigned once per series, from the
        /// extremes gathered so far.
        /// </summary>
        private void UpdateGraph()
        {
            for (int fTmp = 0; fTmp < m_diclxGraphPoints.Count; fTmp++)
            {
                var xPoints = m_diclxGraphPoints[fTmp];

                for (int i = 0; i < xPoints.Count; i++)
                {
                    _CalcValueAndY(xPoints[i]);
                }

                if (EvaluationRule.HasFlag(GraphEvaluationRule.AutoAdjustMinMax))
                {
                    MinValue = Math.Min(LowestValue * 1.1, _dMinVisibleValue);
                    MaxValue = Math.Max(HighestValue * 1.1, _dMaxVisibleValue);
                }
                else
                {
                    DrawGraph(fTmp);
                }
            }
        }

        /// <summary>
        /// Builds the hover text from the X positions set by the last DrawGraph. For each series it
        /// finds the last point at or left of the pointer and the first point at or right of it.
        /// The defaults are zero-valued points at the left and right edges. Holding LeftCtrl
        /// switches to snapping to the nearer point.
        /// </summary>
        private void _DrawToolTip()
        {
            var p = Mouse.GetPosition(GraphCanvas);

            if(p.X < 0 || p.X > GraphCanvas.ActualWidth || p.Y < 0 || p.Y > GraphCanvas.ActualHeight)
                return;
            
            bool keepMouseLeftDirection = Keyboard.IsKeyDown(Key.LeftCtrl);

            // Get values to display
            List<Point> lxMin = new List<Point>();
            List<Point> lxMax = new List<Point>();

            Point xMin = new Point(0, 0, 0), xMax = new Point(0, GraphCanvas.ActualWidth, 0);

            foreach (var xSeries in m_diclxGraphPoints.Values)
            {
                xMin = new Point(0, 0, 0); xMax = new Point(0, GraphCanvas.ActualWidth, 0);
                foreach (var xPoint in xSeries)
                {
                    // Points are in ascending X, so xMin keeps updating until the loop stops at
                    // the first point at or past the pointer. A point exactly under the pointer
                    // becomes both neighbours.
                    if (xPoint.X <= p.X)
                        xMin = xPoint;
                    if (xPoint.X >= p.X)
                    {
                        xMax = xPoint;

                        break;
                    }
                }

                if(!keepMouseLeftDirection)
                {
                    lxMin.Add(xMin);
                    lxMax.Add(xMax);
                }
                else
                {
                    // Picks the nearer neighbour: xMin at 100, xMax at 130 and the pointer at 120
                    // give 15 >= 10, so xMax wins. In this mode only lxMin is filled.
                    if((xMax.X - xMin.X) / 2 >= xMax.X - p.X)
                    {
                        lxMin.Add(xMax);
                    }
                    else
                    {
                        lxMin.Add(xMin);
                    }
                }
            }

            // Set values
            ToolTip xToolTip = GraphCanvas.ToolTip as ToolTip;
            xToolTip.PlacementRectangle = new Rect(p.X, p.Y, 0, 0);
            String strContent = "";

            if (!keepMouseLeftDirection)
            {
                for (int i = 0; i < lxMin.Count; i++)
                {
                    var xMinPoint = lxMin[i]; var xMaxPoint = lxMax[i];

                    // Interpolates linearly. For a falling segment both differences are flipped,
                    // and the distance is measured from xMax. Rising (100, 2) to (130, 8) at 110
                    // gives 6*10/30+2 = 4. Falling (100, 8) to (130, 2) gives dMouseThing 20 and
                    // 6*20/30+2 = 6.
                    double dXDiff = xMaxPoint.X - xMinPoint.X;
                    double dValueDiff = xMaxPoint.Value - xMinPoint.Value;
                    double dMouseThing = p.X - xMinPoint.X;
                    if (dValueDiff < 0)
                    {
                        dValueDiff *= -1;
                        dMouseThing = (dMouseThing - dXDiff) * -1;
                    }

                    // A zero X gap, as with the pointer on a point, uses that point's value and
                    // avoids dividing by zero.
                    double dCurValue = dXDiff == 0 ? xMinPoint.Value : dValueDiff * (dMouseThing / dXDiff) + Math.Min(xMinPoint.Value, xMaxPoint.Value);

                    // One block per series, separated by newlines, with none after the last.
                    strContent += $"{xMinPoint.TimeStamp} - {xMaxPoint.TimeStamp}{Environment.NewLine}{dCurValue.ToString("#0.00")}" + (i != lxMin.Count - 1 ? Environment.NewLine : "");
                }
            }
            else
            {
                for(int i = 0; i < lxMin.Count; i++)
                {
                    var min = lxMin[i];

                    // Snap mode shows the clamped value together with the raw OriginValue.
                    strContent += $"{min.TimeStamp}{Environment.NewLine}{min.Value.ToString("#0.00")} (Uncapped: {min.OriginValue})" + (i != lxMin.Count - 1 ? Environment.NewLine : "");
                }
            }

            xToolTip.Content = strContent;


            if(!keepMouseLeftDirection)
            {
                MouseDashPath.X1 = p.X;
                MouseDashPath.Y1 = 0;
                MouseDashPath.X2 = p.X;
                MouseDashPath.Y2 = GraphCanvas.ActualHeight;
            }
            else
            {
                // In snap mode the vertical line follows the first series' chosen point.
                MouseDashPath.X1 = lxMin.First().X;
                MouseDashPath.Y1 = 0;
                MouseDashPath.X2 = lxMin.First().X;
                MouseDashPath.Y2 = GraphCanvas.ActualHeight;
            }
        }

        // Y-Value correct and NaN fix
        private void _CalcValueAndY(Point xP)
        {
            // Clamps OriginValue into MinValue..MaxValue as Value and maps it to a Y that puts
            // MaxValue at the top and MinValue at ActualHeight. It then widens the running
            // extremes. For a range spanning zero: height 200 and -5..5 give 20 px per unit with
            // zero at 100, so 3 maps to 40, -2 to 140, and 9 clamps to 5 and maps to 0.
            if (MaxValue > 0 && 0 > MinValue)
            {
                double dYP = GraphCanvas.ActualHeight / (MaxValue - MinValue);
                double dZeroLabelY = dYP * MaxValue;

                xP.Value = Math.Max(Math.Min(MaxValue, xP.OriginValue), MinValue);

                if (xP.Value > 0)
                    xP.Y = dZeroLabelY - dYP * xP.Value;
                else if(xP.Value < 0)
                    xP.Y = dZeroLabelY + dYP * -xP.Value;
                else
                    xP.Y = dZeroLabelY;
            }
            else if (MaxValue + MinValue < 0) {
                // Reached only when MaxValue is not above zero. zeroY is negative, and
                // zeroY/MaxValue is pixels per unit: height 200 with -10..-2 gives a part of
                // -0.25, zeroY -50 and 25 px per unit, so -2 maps to 0 and -10 to 200. With
                // MaxValue 0 that ratio is 0/0, so Y becomes NaN.
                double dMaxValuePart = MaxValue / (MaxValue - MinValue);
                double dZeroLabelY = GraphCanvas.ActualHeight * dMaxValuePart;

                xP.Value = Math.Max(Math.Min(MaxValue, xP.OriginValue), MinValue);

                xP.Y = -((dZeroLabelY / MaxValue) * Math.Max(Math.Min(MaxValue, xP.OriginValue), MinValue) - dZeroLabelY);
            }
            else
            {
                // Covers the remaining ranges, such as the default 0..5: height 200 gives 40 px
                // per unit, so 2 maps to 200-80 = 120.
                xP.Value = Math.Max(Math.Min(MaxValue, xP.OriginValue), MinValue);
                xP.Y = -((GraphCanvas.ActualHeight / (MaxValue - MinValue)) * (Math.Max(Math.Min(MaxValue, xP.OriginValue), MinValue) - MinValue) - GraphCanvas.ActualHeight);
            }

            // A NaN Y, such as the MaxValue 0 case above, is placed at the top of the canvas.
            if (double.IsNaN(xP.Y))
                xP.Y = 0;

            // OriginValue is compared with the running extremes, so a clamped value still widens
            // them.
            if (xP.OriginValue < this.LowestValue)
                LowestValue = xP.OriginValue;
            if (xP.OriginValue > this.HighestValue)
                HighestValue = xP.OriginValue;
        }

        /// <summary>
        /// Collapses the value column only when the average, max and min labels are all off.
        /// </summary>
        private void CheckColumnVisibility()
        {
            if(!_bShowAvg && !_bShowMax && !_bShowMin)
                {
                ValueColumn.MinWidth = 0;
                ValueColumn.Width = new GridLength(0);
            }
            else{
                ValueColumn.MinWidth = 100;
                ValueColumn.Width = GridLength.Auto;
            }
        }

        private void DrawYValues()
        {
        }

        /// <summary>
        /// Returns the first visible, non-empty label that overlaps the given one, skipping that
        /// label by Name. Every child must be a Label with string or null Content, as the casts
        /// require. The rectangles use Margin.Right as X and Margin.Top as Y. Rect.Intersect gives
        /// Rect.Empty only for rectangles that don't touch, so a shared edge counts as overlap.
        /// </summary>
        private (bool, Label?) InterfereWithLabel(UIElementCollection xCollection, Label xLabelToCompare)
        {
            foreach (Label lbl in xCollection)
            {
                if(lbl.Name == xLabelToCompare.Name || lbl.Visibility != Visibility.Visible || (string)lbl.Content == "")
                    continue;

                Rect xRect1 = new Rect(xLabelToCompare.Margin.Right, xLabelToCompare.Margin.Top, xLabelToCompare.ActualWidth, xLabelToCompare.ActualHeight);
                Rect xRect2 = new Rect(lbl.Margin.Right, lbl.Margin.Top, lbl.ActualWidth, lbl.ActualHeight);

                var xRectInt = Rect.Intersect(xRect1, xRect2);
                if (xRectInt != Rect.Empty)
                {
                    return (true, lbl);
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Sets the default fill from a hex color string, a SteelBlue stroke and a width of 2; the
        /// Tag carries the series index used for lookup.
        /// </summary>
        private Path CreatePath(int iSeries)
        {
            Path xNew = new Path();
            xNew.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#666999FF");
            xNew.Stroke = Brushes.SteelBlue;
            xNew.StrokeThickness = 2;
            xNew.Tag = iSeries;

            return xNew;
        }

        /// <summary>
        /// Matches children by Tag. Every child must be a FrameworkElement, and any non-null Tag
        /// must be an int. The new path is inserted at position iSeries, which must not exceed the
        /// child count, so paths stay in series order ahead of later children.
        /// </summary>
        private Path FindOrCreatePath(int iSeries)
        {
            foreach (FrameworkElement fel in GraphCanvas.Children)
            {
                if (fel.Tag != null && (int)fel.Tag == iSeries)
                {
                    return (Path)fel;
                }
            }

            Path xPath = CreatePath(iSeries);
            GraphCanvas.Children.Insert(iSeries, xPath);

            return xPath;
        }

        /// <summary>
        /// Returns the existing list, or registers a new empty one under that index.
        /// </summary>
        private List<Point>? FindOrCreateSeries(int iSeries)
        {
            if (m_diclxGraphPoints.TryGetValue(iSeries, out List<Point>? value))
                return value;

            List<Point> xList = new List<Point>();
            m_diclxGraphPoints[iSeries] = xList;

            return xList;
        }

        private void UpdateInterferedLabel(Label? xInterferedLbl, Label xLblToUpdate)
        {

        }

        /// <summary>
        /// The hover text is rebuilt on every move, then the event args are passed to OnMouseMove.
        /// </summary>
        private void GraphCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            _DrawToolTip();

            OnMouseMove(e);
        }

        /// <summary>
        /// The vertical mouse line shows only while the pointer is over the canvas.
        /// </summary>
        private void GraphCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MouseDashPath.Visibility = Visibility.Visible;

            OnMouseEnter(e);
        }

        private void GraphCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MouseDashPath.Visibility = Visibility.Collapsed;

            OnMouseLeave(e);
        }

        /// <summary>
        /// Ignores zero-size and unchanged size reports; otherwise every point is remapped.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize == new Size(0, 0) || e.PreviousSize == e.NewSize)
                return;

            UpdateGraph();
            DrawYValues();
        }

        /// <summary>
        /// Value holds the clamped number and OriginValue the raw one; X and Y are canvas pixels.
        /// Because this shares its name with System.Windows.Point, DrawGraph spells out the full
        /// name for geometry.
        /// </summary>
        private class Point
        {
            public double Value;
            public double OriginValue;

            public double X, Y;

            public DateTime TimeStamp;

            public Point()
            { }

            /// <summary>
            /// Sets Value and OriginValue to the same number. It is used for padding entries and
            /// for the tooltip's default neighbours.
            /// </summary>
            public Point(double value, double X, double Y)
            {
                Value = value;
                OriginValue = value;

                this.X = X;
                this.Y = Y;
            }
        }

        /// <summary>
        /// Remaps and redraws every series directly, whatever the rule, because Y depends on the
        /// canvas height and DrawGraph derives X from the width. The loop indexes by counter, so
        /// keys must be 0..Count-1.
        /// </summary>
        private void GraphCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize == new Size(0, 0) || e.PreviousSize == e.NewSize)
                return;

            // recalculate all Y-Coordinates
            for (int fTmp = 0; fTmp < m_diclxGraphPoints.Count; fTmp++)
            {
                foreach (var xP in m_diclxGraphPoints[fTmp])
                {
                    this._CalcValueAndY(xP);
                }

                // redraw
                DrawGraph(fTmp);
            }
        }
    }
}
