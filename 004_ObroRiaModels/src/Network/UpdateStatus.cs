namespace ObroRia.Models.Network
{
    /// <summary>
    /// Ordered roughly along the update lifecycle, with failure last.
    /// </summary>
    public enum UpdateStatus
    {
        UpToDate,
        CheckingForUpdate,
        DownloadingUpdate,
        UpdateReady,
        UpdateCheckFailed
    }
}
