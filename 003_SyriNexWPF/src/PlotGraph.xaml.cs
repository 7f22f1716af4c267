/*
 * Draws a line graph of added points onto GraphCanvas, with a dashed horizontal line and a label
 * marking the average. Each point keeps its raw values and its pixel position. CalcX and CalcY
 * derive the pixels from the canvas's current size and the MaxXValue/MaxYValue ranges, and they
 * are rerun for every point on resize before DrawGraph rebuilds the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF
{
	/// <summary>
	/// Interaction logic for PlotGraph.xaml
	/// </summary>
	public partial class PlotGraph : UserControl
	{

		/// <summary>
		/// Both axis maxima default to 100, and values beyond them are clamped when scaled;
		/// existing points are rescaled only on a size change.
		/// </summary>
		public static DependencyProperty MaxXValueProperty = DependencyProperty.Register("MaxXValue", typeof(double), typeof(GenGraph), new PropertyMetadata(100.0));
		public static DependencyProperty MaxYValueProperty = DependencyProperty.Register("MaxYValue", typeof(double), typeof(GenGraph), new PropertyMetadata(100.0));

		public double MaxXValue
		{
			get { return (double)GetValue(MaxXValueProperty); }
			set { SetValue(MaxXValueProperty, value); }
		}

		public double MaxYValue
		{
			get { return (double)GetValue(MaxYValueProperty); }
			set { SetValue(MaxYValueProperty, value); }
		}

		public GraphSortRule Ruleset { get; set; } = GraphSortRule.None;

		List<Point> m_lxGraphPoints = new List<Point>();

		public PlotGraph()
		{
			InitializeComponent();
		}

		public void AddEntry(double dX, double dY)
		{
			Point xPoint = new(dX, dY, 0, 0);

			// Only the new point is scaled here; the others keep the pixels from their own scaling
			// or from the last resize.
			CalcX(xPoint);
			CalcY(xPoint);

			m_lxGraphPoints.Add(xPoint);

			// SortByX is matched by equality and SortByY as a flag bit; the whole list is
			// re-sorted on every add.
			if (Ruleset == GraphSortRule.SortByX)
			{
				m_lxGraphPoints = m_lxGraphPoints.OrderBy(xP => xP.XValue).ToList();
			}
			if ((Ruleset & GraphSortRule.SortByY) == GraphSortRule.SortByY)
			{
				m_lxGraphPoints = m_lxGraphPoints.OrderBy(xP => xP.YValue).ToList();
			}

			DrawGraph();
		}

		private void DrawGraph()
		{
			if (m_lxGraphPoints.Count == 0)
			{
				return;
			}

			PathFigure xPath = new()
			{
				IsFilled = false,
				IsClosed = false,
				StartPoint = new System.Windows.Point(m_lxGraphPoints[0].XScaled, m_lxGraphPoints[0].YScaled)
			};
			// dAvg sums the scaled pixel Y values to place the dashed line, while dXAvg sums the
			// raw YValue for the label text.
			double dAvg = 0.0;
			double dXAvg = 0.0;

			for (int i = 0; i < m_lxGraphPoints.Count; i++)
			{
				System.Windows.Point xP = new System.Windows.Point(m_lxGraphPoints[i].XScaled, m_lxGraphPoints[i].YScaled);
				dAvg += xP.Y;
				dXAvg += m_lxGraphPoints[i].YValue;
				xPath.Segments.Add(new LineSegment(xP, true));
			}

			PathGeometry pathGeometry = new PathGeometry(new PathFigure[1] { xPath });

			GraphPath.Data = pathGeometry;

			// Update Avg Dash
			dAvg /= m_lxGraphPoints.Count;
			// Since pixel Y is a linear map of the clamped value, the mean pixel equals the pixel
			// of the mean clamped value, so the line and label agree unless some value was
			// clamped.
			dXAvg /= m_lxGraphPoints.Count;
			AvgValueDashPath.X1 = 0;
			AvgValueDashPath.Y1 = dAvg;

			AvgValueDashPath.X2 = GraphCanvas.ActualWidth;
			AvgValueDashPath.Y2 = dAvg;

			AvgLabel.Content = dXAvg.ToString("#0.00");
			// The label is centred on the line, then pushed 25 pixels away from a near edge.
			// Example: with canvas height 200 and label height 20, a line at 10 gives 0, which
			// becomes 25; a line at 190 gives 180, which is above 170 and becomes 155.
			dAvg -= AvgLabel.Height / 2;
			if (dAvg < 25)
			{
				dAvg += 25;
			}
			else if(dAvg > GraphCanvas.ActualHeight - 30)
			{
				dAvg -= 25;
			}
			AvgLabel.Margin = new Thickness(0,dAvg, 0, 0);
		}

		private void CalcX(Point xPoint)
		{
			// Example: width 400, MaxXValue 100 and XValue 25 give 400/100*25 = 100; an XValue of
			// 150 is clamped to 100 and lands at 400.
			xPoint.XScaled = GraphCanvas.ActualWidth / MaxXValue * Math.Max(Math.Min(MaxXValue, xPoint.XValue), 0);
		}
		private void CalcY(Point xPoint)
		{
			// Y is flipped because canvas y grows downward. Example: height 200, MaxYValue 100 and
			// YValue 25 give -(2*25 - 200) = 150, so larger values sit higher.
			xPoint.YScaled = -(GraphCanvas.ActualHeight / MaxYValue * Math.Max(Math.Min(MaxYValue, xPoint.YValue), 0) - GraphCanvas.ActualHeight);
		}

		#region Events
		/// <summary>
		/// For Paint
		/// </summary>
		void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Zero and unchanged sizes are skipped; otherwise every stored point is rescaled for
			// the new canvas size.
			if (e.NewSize == new Size(0, 0) || e.PreviousSize == e.NewSize)
			{
				return;
			}

			foreach (Point xP in m_lxGraphPoints)
			{
				CalcX(xP);
				CalcY(xP);
			}

			DrawGraph();
		}
		/// <summary>
		/// A mutable class, so CalcX and CalcY update the stored point in place through its
		/// reference.
		/// </summary>
		class Point
		{
			public double XValue;
			public double YValue;
			public double XScaled;
			public double YScaled;
			public Point(double xValue, double yValue, double XScaled, double YScaled)
			{
				this.XValue = xValue;
				this.YValue = yValue;
				this.XScaled = XScaled;
				this.YScaled = YScaled;
			}
		}
		#endregion
	}
}
