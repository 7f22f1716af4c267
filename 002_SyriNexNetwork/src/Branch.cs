/*
 * Release branch names; with default values, STABLE is 0 and CUTTING_EDGE 8.
 */
namespace SyriNex.Network
{
    public enum Branch
    {
        STABLE,
        TECHNICAL,
        PREALPHA,
        PREALPHAV2,
        ALPHA,
        PREBETA,
        PREBETAV2,
        BETA,
        CUTTING_EDGE
    }
}
