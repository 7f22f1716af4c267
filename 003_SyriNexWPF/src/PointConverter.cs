/*
 * Turns the points, the settings and the X slot map into one line figure. Each visible point gets
 * a pixel X from its slot and a pixel Y from its value, and both are written back onto the point.
 * As a side effect, the pixel Y of the zero line and of the average line are stored in the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF;

public class PointConverter : MultiConverMarkupExtension<PointConverter>
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Missing inputs or an empty list give an empty geometry.
        if (values.Length < 3 ||
            values[0] is not List<GenGraphPoint> points ||
            !points.Any() ||
            values[1] is not GenGraphV2Settings settings ||
            values[2] is not Dictionary<int, float> xDic)
            return new PathGeometry();

        double strokeThickness = 1;
        // A numeric parameter is taken as the stroke thickness. Y values are kept at least that
        // far from the top edge so the line is not clipped.
        if (parameter is string strP && !double.TryParse(strP, out strokeThickness))
            strokeThickness = 1;

        //max & adapt Y param
        #region maxY adapt values

        var yZeroPath = (float)settings.CanvasHeight;
        // When the range spans zero, the zero line sits at height * Max / (Max + |Min|), so a
        // height of 200 with +100/-100 puts it at 100. Otherwise the baseline is the bottom edge.
        if (settings.MaxValue > 0 && settings.MinValue < 0)
        {
            // 1 pixel's representation of value
            float pixelRatio = (float)settings.CanvasHeight / (settings.MaxValue + Math.Abs(settings.MinValue));
            // Represent the higher positive value
            yZeroPath = pixelRatio * settings.MaxValue;
        }
        #endregion

        // The figure is filled and closed only when MinValue is positive. It starts at the right
        // edge, at the Y computed for the newest point.
        var xx = new PathFigure
        {
                IsFilled = settings.MinValue > 0,
                IsClosed = settings.MinValue > 0,
                StartPoint = new Point(xDic.Last().Value, points.Last().Y)
        };

        //To render slowly points recording, in the beginning
        int skip = points.Count() - settings.MaxEntries;

        float percOfSuperior = settings.MaxValue / (settings.MaxValue - settings.MinValue);

        float nHeight = (float)settings.CanvasHeight * percOfSuperior; 
        float ratio = (float)settings.CanvasHeight / (settings.MaxValue + Math.Abs(settings.MinValue));
        float avgValue = 0f;

        // Walks from newest to oldest with skip = count - MaxEntries, so the newest point always
        // takes the last slot. With 5 points and 25 entries, skip is -20 and points 0 to 4 take
        // slots 20 to 24. When there are more points than entries, the oldest points are left out.
        for (var i = points.Count() - 1; i - skip >= 0 && i >= 0; i--)
        {
            points[i].X = xDic[i - skip];
            _CalcY(settings, points[i], ratio, yZeroPath, nHeight);
            xx.Segments.Add(new LineSegment(new Point(points[i].X, Math.Max(strokeThickness, points[i].Y)), true));
            avgValue += points[i].Value;
        }
        xx.StartPoint = new Point(xDic.Last().Value, points.Last().Y);

        //Path AverAge
        #region Path AverAge
        if (points.Count() >= settings.MaxEntries)
            avgValue /= settings.MaxEntries;
        else
            avgValue /= points.Count();
        // The sum covers only the drawn points, and either divisor equals their number.
        GenGraphPoint avg = new(avgValue);
        _CalcY(settings, avg, ratio, yZeroPath, nHeight);
        #endregion

        settings.ZeroPath = yZeroPath;
        settings.AvgPath = avg.Y;


        return new PathGeometry([xx]);
    }
    public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException("Cannot convert only a name to a full path");

    /// <summary>
    /// Maps a value to a pixel Y that grows downward. In the spanning case, with a ratio of 1 and
    /// zero at 100, a value of 40 lands at 60 and -30 lands at 130. In the last case Y = H - H/Max
    /// * value, so with Max 100 and H 200 a value of 50 lands at 100. A Max of 0 can give NaN,
    /// which is forced to 0.
    /// </summary>
    private void _CalcY(GenGraphV2Settings settings, GenGraphPoint xP, float ratio, float positiveRange, float nHeight)
    {
        if (settings.MaxValue > 0 && settings.MinValue < 0)
        {
            if (xP.Value > 0)
            {
                xP.Y = positiveRange - (ratio * xP.Value);
            }
            else if (xP.Value < 0)
            {
                xP.Y = positiveRange + (ratio * -xP.Value);
            }
            else
                xP.Y = positiveRange;
        }
        else if (settings.MaxValue + settings.MinValue < 0)
        {
            // Used when the range leans negative, with nHeight = H * Max / (Max - Min).
            xP.Y = -(nHeight / settings.MaxValue * xP.Value - nHeight);
        }
        else
            xP.Y = -((float)settings.CanvasHeight / settings.MaxValue * xP.Value - (float)settings.CanvasHeight);

        if (float.IsNaN(xP.Y)) xP.Y = 0;
    }
}
