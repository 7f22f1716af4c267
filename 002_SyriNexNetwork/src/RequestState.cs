namespace SyriNex.Network
{
    public enum RequestState
    {
        Waiting,
        Requested,
        Successful,
        Failed
    }
}
