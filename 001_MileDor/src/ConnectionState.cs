/// <summary>
/// Declares three connection states: connected, disconnected and connecting.
/// </summary>
internal enum ConnectionState
{
    Connected,
    Disconnected,
    Connecting
}
