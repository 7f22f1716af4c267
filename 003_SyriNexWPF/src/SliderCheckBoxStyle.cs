/*
 * Enumerates the two slider check-box styles, Round and Corners.
 */
namespace SyriNex.WPF
{
    public enum SliderCheckBoxStyle
    {
        Round,
        Corners,
    }
}
