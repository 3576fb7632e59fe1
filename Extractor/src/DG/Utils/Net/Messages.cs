namespace DG.Utils.Net
{
    /// <summary>The message ids that a DG server answers.</summary>
    public enum Messages
    {
        HELLO = 1,
        CONNECT = 2,
        DISCONNECT = 3
    }
}
