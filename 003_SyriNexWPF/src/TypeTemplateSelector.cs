/*
 * Picks a DataTemplate for an item by its runtime type from the list of entries declared in XAML,
 * and caches the result per type. Each entry's DataType is TargetType, or TargetType closed over
 * GenericType when that is set. Lookup tries open generic definitions first, then the exact type,
 * then base classes, and within each step the first entry in list order wins.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SyriNex.WPF;

[ContentProperty("DataTemplate")]
public class DataTypeTemplate
{
    [DefaultValue(null), Ambient]
    public Type? TargetType { get; set;}

    [DefaultValue(null), Ambient]
    public Type? GenericType { get; set;}

    [DefaultValue(null), Ambient]
    public DataTemplate? DataTemplate { get; set;}

    [DefaultValue(null), Ambient]
    public Type? DataType
    {
        get
        {
            if(GenericType != null)
            {
                // For example, TargetType List<> with GenericType int gives List<int>. A
                // TargetType that is not an open generic definition makes MakeGenericType throw.
                return TargetType?.MakeGenericType(GenericType);
            }

            return TargetType;
        }
    }
}


[ContentProperty("Templates")]
public class DataTypeTemplateSelector : DataTemplateSelector
{
    public List<DataTypeTemplate> Templates { get; } = [];

    private readonly Dictionary<Type, DataTemplate?> _mappedTypes = [];

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if(item == null || Templates == null)
        {
            return null;
        }

        Type itemType = item.GetType();
        // A miss is cached as null as well, and the cache is never cleared, so entries added to
        // Templates later are not seen for a type already looked up.
        if(_mappedTypes.TryGetValue(itemType, out var foundValue))
        {
            return foundValue;
        }

        if(itemType.IsGenericType)
        {
            // Only entries whose DataType is an open definition can match, such as List<> for a
            // List<string>, and the search also climbs the item's base classes.
            foundValue = Templates.FirstOrDefault(x => _IsGenericTypeOf(x.DataType, itemType))?.DataTemplate;
        }

        foundValue ??= Templates.FirstOrDefault(x => x.DataType == itemType)?.DataTemplate;
        // IsSubclassOf ignores interfaces and the type itself, so only entries for base classes
        // match here.
        foundValue ??= Templates.FirstOrDefault(x => x.DataType != null && itemType.IsSubclassOf(x.DataType))?.DataTemplate;

        _mappedTypes[itemType] = foundValue;

        return foundValue;
    }

    private static bool _IsGenericTypeOf(Type? genericType, Type someType)
    {
        if(genericType == null)
        {
            return false;
        }
        if(someType.IsGenericType && (genericType == (someType.GetGenericTypeDefinition())))
        {
            return true;
        }

        return someType.BaseType != null && _IsGenericTypeOf(genericType, someType.BaseType);
    }
}
