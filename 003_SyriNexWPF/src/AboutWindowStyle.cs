/*
 * Enumerates the two about-window styles, Basic and Custom.
 */
namespace SyriNex.WPF
{
    public enum AboutWindowStyle {
        Basic,
        Custom,
    }
}
