namespace FlasherGui.Config
{
    /// <summary>
    /// How the update server is reached, in the order ServerLib numbers them (0, 1, 2).
    /// </summary>
    public enum ProxyMode
    {
        Auto,
        Disable,
        Custom
    }
}
