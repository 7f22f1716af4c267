/*
 * Maps control names to style loaders, one per name, all registered by the static constructor
 * before first use. GetStyle finds the loader by control name and asks it for the key, so a
 * dictionary file is read only when one of its styles is first requested.
 */
using System.Collections.Generic;
using System.Windows;

namespace SyriNex.WPF.Styles;

internal static class StyleLoaderHelper
{
    private static Dictionary<string, StyleLoader> _styles = [];

    static StyleLoaderHelper()
    {
        RegisterStyle("GroupMenu", "MvvMMenuStyles.xaml");
        RegisterStyle("GroupMenuGroup", "GroupMenuGroupStyles.xaml");
        RegisterStyle("Flyout", "FlyoutStyles.xaml");
        RegisterStyle("NotificationMenu", "NotificationStyles.xaml");
        RegisterStyle("CryButton", "ButtonStyles.xaml");
        RegisterStyle("CryLogVisualizer", "LogStyles.xaml");
        // Log and CryLogVisualizer share a file but get separate loaders, so each keeps its own
        // loaded copy.
        RegisterStyle("Log", "LogStyles.xaml");
        RegisterStyle("MvvMChangelog", "ChangelogStyles.xaml");
        RegisterStyle("ListBoxMvvM", "ListBoxStyles.xaml");
        RegisterStyle("NestingControl", "NestingControlStyles.xaml");
        RegisterStyle("TextBox", "TextBoxStyles.xaml");
        RegisterStyle("CrySlider", "SliderStyles.xaml");
        RegisterStyle("SliderCheckBox", "SliderCheckBoxStyles.xaml");
        RegisterStyle("CheckBox", "CheckBoxStyles.xaml");
        RegisterStyle("TabMenu", "TabMenuStyles.xaml");
        RegisterStyle("TabMenuItem", "TabMenuItemStyles.xaml");
    }

    private static void RegisterStyle(string controlName, string path)
    {
        if(_styles.ContainsKey(controlName))
        {
            // A duplicate name fails the static constructor, and every later use of the class then
            // throws TypeInitializationException.
            throw new Exception($"{controlName} is already registered");
        }

        _styles[controlName] = new StyleLoader(path);
    }

    internal static Style GetStyle(string controlName, string key)
    {
        if(!_styles.TryGetValue(controlName, out var found))
        {
            // Control names are matched case-sensitively against the registered set.
            throw new Exception($"StyleLoaderHelper: {controlName} does not exist in style collection");
        }

        return found.GetStyle(key);
    }
}
