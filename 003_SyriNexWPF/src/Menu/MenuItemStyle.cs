/*
 * Names three menu item layouts: default, compact and vertical.
 */
namespace SyriNex.WPF.Menu
{
    public enum MenuItemStyle
    {
        DEFAULT,
        COMPACT,
        VERTICAL
    };
}
