/*
 * Request states; by default NotSent 0, Requested 1, Successful 2, Failed 3.
 */
namespace SyriNex.Network
{
    public enum RequestState
    {
        NotSent,
        Requested,
        Successful,
        Failed
    }
}
