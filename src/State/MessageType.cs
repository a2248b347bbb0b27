namespace Elvavex.BlazorAdmin.State
{
    /// <summary>
    /// Level of a progress message; its lower-case name is the message's CSS class.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Danger
    }
}
