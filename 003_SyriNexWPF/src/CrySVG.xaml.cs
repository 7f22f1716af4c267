/*
 * Reads an SVG resource named by Source and draws its geometry in the DrawPath Path. It takes
 * fill, stroke and stroke-width from the root svg element. The local _getPath then walks every
 * descendant depth-first, adding each path's d data to one GeometryGroup. That group and a single
 * stroke brush are assigned to DrawPath at the end, so every path shares one fill, stroke and
 * thickness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

using System.ComponentModel;
using System.CodeDom.Compiler;
namespace SyriNex.WPF;

public partial class CrySVG : UserControl
{
    public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(CrySVG), new PropertyMetadata(null, _SourceChanged));
    private static Dictionary<string, string> ms_dicFillRuleMatchup = new Dictionary<string, string>()
    {
        { "evenodd", "EvenOdd" },
        { "nonzero", "Nonzero" }
    };

    private static void _SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        CrySVG xThis = d as CrySVG;
        if (xThis == null) return;
        // The new value is passed straight in, so UpdateSource never reads the Source property
        // itself.
        xThis.UpdateSource(e.NewValue as Uri);
    }

    #region Properties
    [Description("Source")]
    [Category("Options")]
    public Uri Source
    {
        get => (Uri)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
    #endregion

    public CrySVG()
    {
        InitializeComponent();
    }

    

    /// <summary>
    /// Loads the SVG and tries to put all of the paths onto the path item.
    /// </summary>
    /// <param name="sSource">The resource uri of the svg file.</param>
    /// <exception cref="ArgumentException"></exception>
    private void UpdateSource(Uri? sSource)
    {
        if (sSource == null) return;
        // A null source or a name without a lower-case ".svg" ending returns silently and leaves
        // the current drawing as it is. The check is case-sensitive, so "icon.SVG" is ignored.
        if (!sSource.OriginalString.EndsWith(".svg")) return;

        StreamResourceInfo xStream = Application.GetResourceStream(sSource);

        // With no resolver, external DTDs or entities that the file references are not fetched
        // while loading.
        XmlDocument xXML = new XmlDocument() { XmlResolver = null };
        using (StreamReader sr = new StreamReader(xStream.Stream))
        {
            xXML.Load(sr);
        }

        // The root name must be exactly "svg", so a prefixed root such as "svg:svg" raises this
        // exception.
        if (xXML.DocumentElement == null || xXML.DocumentElement.Name != "svg") throw new ArgumentException("The given source it not a valid svg file");
        var elements = xXML.GetElementsByTagName("svg");
        if (elements == null || elements.Count == 0) throw new ArgumentException("The given source it not a valid svg file");

        // Elements come back in document order, so item 0 is the root element that was checked
        // above.
        var element = elements.Item(0);
        if (element == null || element.Attributes == null) throw new ArgumentException("The given source it not a valid svg file");

        XmlAttribute? xAttribute = element.Attributes["fill"];
        // A value of "none" leaves Fill unset. Any other value goes through ColorConverter, for
        // example "#FF0000" or "Red", and a string it cannot read throws.
        if (xAttribute != null && xAttribute.Value != "none" && xAttribute.Value != "currentColor")
            DrawPath.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(xAttribute.Value));
        xAttribute = element.Attributes["stroke"];
        if (xAttribute != null && xAttribute.Value != "currentColor")
            DrawPath.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(xAttribute.Value));
        xAttribute = element.Attributes["stroke-width"];
        if (xAttribute != null)
            DrawPath.StrokeThickness = double.Parse(xAttribute.Value, CultureInfo.InvariantCulture);

        GeometryGroup xGeoGroup = new GeometryGroup();
        // The root's stroke, else white, is the fallback. This value is assigned to DrawPath.Stroke
        // after the walk, so a group fill found there replaces it.
        Brush stroke = element.Attributes["stroke"] is { Value: not "currentColor" } ? DrawPath.Stroke : Brushes.White;

        // The local function captures xAttribute, stroke and xGeoGroup, so every recursion level
        // writes into the same variables.
        void _getPath(XmlNode node)
        {
            foreach(XmlNode itNode in node.ChildNodes)
            {
                if (itNode.Name == "g" && itNode.Attributes != null)
                {
                    xAttribute = itNode.Attributes["fill"];
                    if (xAttribute != null && xAttribute.Value != "none" && xAttribute.Value != "currentColor")
                    {
                        // Groups are visited in document order, so the fill of the last g element
                        // that has one becomes the stroke.
                        stroke = xAttribute.Value.BrushFromHex();
                    }
                        
                }

                if (itNode.Name == "path")
                {
                    Geometry xGeometry;
                    // Geometry.Parse reads WPF path markup. A d string it cannot parse throws, and
                    // a path without d raises ArgumentException.
                    if (itNode.Attributes["d"] != null)
                        xGeometry = Geometry.Parse(itNode.Attributes["d"].Value);
                    else
                        throw new ArgumentException("The given source it not a valid svg file");

                    // DrawPath has only one StrokeThickness, so the last path with a stroke-width
                    // sets it for all paths.
                    xAttribute = itNode.Attributes["stroke-width"];
                    if (xAttribute != null)
                        DrawPath.StrokeThickness = double.Parse(xAttribute.Value, CultureInfo.InvariantCulture);
                    
                    xGeoGroup.Children.Add(xGeometry);
                }

                if (itNode.Name == "line")
                {
                    Line xLine = new Line();
                    // All four coordinates are required; if any one is missing the load stops with
                    // ArgumentException.
                    if (itNode.Attributes["x1"] != null && itNode.Attributes["x2"] != null && itNode.Attributes["y1"] != null && itNode.Attributes["y2"] != null)
                    {
                        xLine.X1 = double.Parse(itNode.Attributes["x1"].Value, CultureInfo.InvariantCulture);
                        xLine.X2 = double.Parse(itNode.Attributes["x2"].Value, CultureInfo.InvariantCulture);
                        xLine.Y1 = double.Parse(itNode.Attributes["y1"].Value, CultureInfo.InvariantCulture);
                        xLine.Y2 = double.Parse(itNode.Attributes["y2"].Value, CultureInfo.InvariantCulture);
                    }
                    else
                        throw new ArgumentException("The given source it not a valid svg file");

                    if (itNode.Attributes["fill"] != null && itNode.Attributes["fill"].Value != "none" && itNode.Attributes["fill"].Value != "currentColor")
                        xLine.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(itNode.Attributes["fill"].Value));
                    if (itNode.Attributes["stroke"] != null && itNode.Attributes["stroke"].Value != "currentColor")
                        xLine.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(itNode.Attributes["stroke"].Value));
                    if (itNode.Attributes["stroke-opacity"] != null)
                        xLine.Opacity = double.Parse(itNode.Attributes["stroke-opacity"].Value, CultureInfo.InvariantCulture);

                    xGeoGroup.Children.Add(new LineGeometry(new Point(xLine.X1, xLine.Y1), new Point(xLine.X2, xLine.Y2)));
                }

                // Recursion runs for every node that has children, so paths nested in groups at
                // any depth are collected.
                if (itNode.HasChildNodes)
                    _getPath(itNode);
            }
        }

        if (element.HasChildNodes)
            _getPath(element);

        DrawPath.Stroke = stroke;
        DrawPath.Data = xGeoGroup;
    }
}
