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
        UpdateCheckFailed,
        // The update banner's names for the same states.
        Checking = CheckingForUpdate,
        Downloading = DownloadingUpdate,
        Ready = UpdateReady,
        Error = UpdateCheckFailed
    }
}
