/*
 * Enumerates the two check-box styles, Round and Corners.
 */
namespace SyriNex.WPF
{
    public enum CheckBoxStyle
    {
        Round,
        Corners,
    }
}
