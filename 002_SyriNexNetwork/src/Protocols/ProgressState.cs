/*
 * Two progress states; by default InProgress is 0 and Finished is 1.
 */
namespace SyriNex.Network.Protocols
{
    public enum ProgressState
    {
        InProgress,
        Finished
    }
}
