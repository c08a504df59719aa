namespace FlasherGui.FlasherLibrary
{
    /// <summary>
    /// An error to show on the failure page: its code and the arguments of its description.
    /// </summary>
    public interface IFlasherLibException
    {
        object[] Args { get; }
        FlasherLibErrorCode Code { get; }
    }
}
