/// <summary>
/// Three connection stages: disconnected, connecting and connected.
/// </summary>
public enum TwitchConnectState
{
    DISCONNECTED,
    CONNECTING,
    CONNECTED
}
