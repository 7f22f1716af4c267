/*
 * Loads one XAML resource dictionary from this assembly's Styles folder on the first style
 * request, then serves Style entries from it by key.
 */
using System.Windows;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace SyriNex.WPF.Styles;

internal class StyleLoader
{
    /// <summary>
    /// A pack URI prefix built from the executing assembly's name, so a relative file name such as
    /// ButtonStyles.xaml resolves to a component resource.
    /// </summary>
    private static string _defaultPath = "pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Styles/";
    private string _dicPath = null!;
    private ResourceDictionary _dic = null!;

    internal StyleLoader(string dicPath)
    {
        _dicPath = dicPath ?? throw new ArgumentNullException(nameof(dicPath));
    }

    internal Style GetStyle(string key)
    {
        if(_dic == null)
        {
            LoadResourceDic();
        }
        // A missing key throws instead of returning null, so callers always get a Style or an
        // exception.
        if(!_dic.Contains(key))
        {
            throw new NullReferenceException($"ResourceDictionary does not contain key '{key}'");
        }

        return (Style)_dic[key];
    }

    [MemberNotNull("_dic")]
    private void LoadResourceDic()
    {
        var set = new ResourceDictionary
        {
            Source = new Uri(_defaultPath + _dicPath, UriKind.RelativeOrAbsolute)
        };

        _dic = set ?? throw new NullReferenceException($"Could not load ResourceDictionary from {_defaultPath + _dicPath}");
    }
}
