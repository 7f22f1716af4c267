/*
 * Selects between two group menu layouts: left-aligned or ribbon.
 */
namespace SyriNex.WPF.Menu
{
    public enum GroupMenuStyleEnum
    {
        LeftAligned,
        Ribbon
    }
}
