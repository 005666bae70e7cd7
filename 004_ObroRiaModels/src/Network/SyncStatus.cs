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
        NotSynced,
        // The sync footer's names for the same states.
        Working = Success,
        Warning = CompletedWithError,
        OutOfSync = NotSynced
    }
}
