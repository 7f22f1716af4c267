/*
 * Loads a JSON resource named by Source and draws its line elements in the DrawPath Path. Changing
 * Source calls _SourceChanged, which calls UpdateSource. UpdateSource deserializes the text into a
 * PathImage, stores it in m_xImg, and builds one GeometryGroup holding a LineGeometry for each
 * Line element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

using System.ComponentModel;
using System.CodeDom.Compiler;

namespace SyriNex.WPF;

public partial class CryImg : UserControl
{
    public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(CryImg), new PropertyMetadata(null, _SourceChanged));
    private PathImage m_xImg = null;

    private static void _SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        CryImg xThis = d as CryImg;
        if (xThis == null) return;
        xThis.UpdateSource();
    }


    #region Enum
    /// <summary>
    /// Only Line elements become geometry; every other type is skipped when the drawing is built.
    /// </summary>
    private enum ElementType
    {
        Line,
        Move,
        Elliptical_Arc,
        Arc,
        Close
    }
    #endregion

    #region Class
    [JsonObject("PathImage")]
    private class PathImage
    {
        /// <summary>
        /// Newtonsoft includes this non-public field because it carries JsonProperty; the JSON key
        /// must be "Elements".
        /// </summary>
        [JsonProperty("Elements")]
        internal Element[] axElements;
    }

    [JsonObject("Element")]
    private class Element
    {
        [JsonProperty("Type")]
        internal ElementType Type;

        /// <summary>
        /// Each point array holds X at index 0 and Y at index 1, and both are converted to double when
        /// drawn.
        /// </summary>
        [JsonProperty("NormalizedStartPointData")]
        internal object[] NormalizedStartPointData;

        [JsonProperty("NormalizedEndPointData")]
        internal object[] NormalizedEndPointData;
    }
    #endregion

    #region Properties
    [Description("Source")]
    [Category("Options")]
    public Uri Source
    {
        get => (Uri)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
    #endregion

    public CryImg()
    {
        InitializeComponent();
    }

    public CryImg(Uri xSource) : this()
    {
        Source = xSource;
    }

    private void UpdateSource()
    {
        string sJson;
        using (StreamReader sr = new StreamReader(Application.GetResourceStream(Source).Stream))
            sJson = sr.ReadToEnd();

        m_xImg = JsonConvert.DeserializeObject<PathImage>(sJson, new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented
        });

        // An empty element list returns early, so the previous DrawPath.Data stays on screen.
        if (m_xImg.axElements.Count() == 0) return;

        GeometryGroup xGeoGroup = new GeometryGroup();

        foreach(var element in m_xImg.axElements)
        {
            if (element.Type == ElementType.Move || element.Type == ElementType.Close) continue;
            if (element.Type != ElementType.Line) continue;

            // For example, start [0, 0] and end [1, 1] give a diagonal from (0,0) to (1,1).
            Geometry lineGeo = new LineGeometry(new Point(Convert.ToDouble(element.NormalizedStartPointData[0]), Convert.ToDouble(element.NormalizedStartPointData[1])), new Point(Convert.ToDouble(element.NormalizedEndPointData[0]), Convert.ToDouble(element.NormalizedEndPointData[1])));
            xGeoGroup.Children.Add(lineGeo);
        }
        // The whole group is assigned at once, replacing the earlier drawing rather than adding to
        // it.
        DrawPath.Data = xGeoGroup;
    }
}
