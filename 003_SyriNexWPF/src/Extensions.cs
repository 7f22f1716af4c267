/*
 * Extension helpers for WPF visuals: walking up the visual tree to the nearest ancestor of a given
 * type, and turning colour hex strings or Color values into brushes. Hex text is first checked by
 * Tools.ValidateStringToHexBrush, and then one shared BrushConverter converts it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SyriNex.Core;

public static class Extensions
{
    /// <summary>
    /// Created once with the class and reused by every BrushFromHex call.
    /// </summary>
    private static BrushConverter _brushConverter = new BrushConverter();

    /// <summary>
    /// Recurses one visual parent at a time and returns the first ancestor of type T, starting
    /// above child itself; it returns null when the root is reached without a match.
    /// </summary>
    public static T? FindParent<T>(this DependencyObject child)
        where T : DependencyObject
    {
        //get parent item
        DependencyObject? parentObject = VisualTreeHelper.GetParent(child);

        //we've reached the end of the tree
        if (parentObject == null) return null;

        //check if the parent matches the type we're looking for
        if (parentObject is T parent)
            return parent;
        else
            return FindParent<T>(parentObject);
    }

    /// <summary>
    /// Returns the <see cref="Brush"/> object from a valid hex string. 
    /// </summary>
    /// <param name="Hex">A valid hex string without alpha component or with. Format: "#FFFFFF"(RGB) or "#FFFFFFFF"(ARGB)</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">Throws an exception if the hex string is not valid.</exception>
    public static Brush BrushFromHex(this string Hex)
    {
        if (!Tools.ValidateStringToHexBrush(Hex, out _))
            throw new ArgumentException("Given hex value is not valid for conversion into brush.", "Hex");
        var returnValue = _brushConverter.ConvertFrom(Hex);

        if (returnValue == null)
            throw new ArgumentException("Somehow the hex was invalid even after validation.");

        return (Brush)returnValue;
    }

    public static SolidColorBrush ToBrush(this Color color)
    {
        return new SolidColorBrush(color);
    }
}
