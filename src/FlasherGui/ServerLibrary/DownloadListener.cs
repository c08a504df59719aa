namespace FlasherGui.ServerLibrary
{
    /// <summary>
    /// Progress callback of ServerLib.dll: the download status and the bytes done of all.
    /// </summary>
    public delegate int DownloadListener(uint dwStatus, uint downloaded, uint overAll);
}
