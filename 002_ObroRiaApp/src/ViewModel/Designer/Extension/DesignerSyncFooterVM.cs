/*
 * Exposes a sync summary and status that start as up to date. Both can be set after construction.
 */
using ObroRia.Models.Network;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerSyncFooterVM
    {
        public string SyncSummary { get; set; }

        public SyncStatus SyncStatus { get; set; }

        public DesignerSyncFooterVM()
        {
            SyncSummary = "Up to date";
            SyncStatus = SyncStatus.UpToDate;
        } 
    }
}
