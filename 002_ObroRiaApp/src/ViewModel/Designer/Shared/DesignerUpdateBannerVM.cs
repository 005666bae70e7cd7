/*
 * Sets the update banner flags to one state: an update is ready, notes are available, the banner
 * is visible and the notes are hidden.
 */
using System.ComponentModel;
namespace ObroRia.App.ViewModel.Designer.Shared
{
    internal class DesignerUpdateBannerVM
    {
        public bool IsUpdateReady { get; set; }
        public bool IsUpdateChecking { get; set; }
        public bool IsUpdateDownloading { get; set; }
        public bool IsUpdateUpToDate { get; set; }
        public bool IsUpdateBannerVisible { get; set; }
        public bool IsUpdateNotesVisible { get; set; }
        public bool IsUpdateNotesAvailable { get; set; }
        public bool IsUpdateError { get; set; }
        public string UpdateNotes { get; set; }
        public string UpdateMessage { get; set; }

        public DesignerUpdateBannerVM()
        {
            // Of the status flags only IsUpdateReady is true, so checking, downloading, up to date
            // and error are all false. UpdateNotes uses \n as its line break.
            IsUpdateReady = true;
            IsUpdateNotesVisible = false;
            IsUpdateBannerVisible = true;
            IsUpdateChecking = false;
            IsUpdateDownloading = false;
            IsUpdateNotesAvailable = true;
            IsUpdateUpToDate = false;
            IsUpdateError = false;
            UpdateNotes = "Obroria 0.3.6\n- New Stuff";
            UpdateMessage = "New Version of ObroRia available";
        }
    }
}
