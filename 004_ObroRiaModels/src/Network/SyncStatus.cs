namespace ObroRia.Models.Network
{
    /// <summary>
    /// CompletedWithError differs from Success even though the sync finished.
    /// </summary>
    public enum SyncStatus
    {
        Success,
        CompletedWithError,
        Syncing,
        NotSynced
    }
}
