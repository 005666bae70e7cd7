/*
 * Holds one login's details as a selectable list entry. Only the selection flag can change after
 * construction, and it raises change notifications for bindings. The constructor sets every other
 * value once, and each of its parameters defaults to null. The two availability flags are worked
 * out from Notes and FaviconFilePath on every read.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObroRia.ViewModels.DisplayModels
{
    public class DisplayUpdateLoginItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; }
        public DateTime? DateCreated { get; }
        public string Website { get; }
        public string Username { get; }
        public string Notes { get; }
        /// <summary>
        /// True only when Notes is non-null and non-empty, so an empty string counts as no notes.
        /// </summary>
        public bool IsNotesAvailable { get => !string.IsNullOrEmpty(Notes); }
        public string FaviconPlaceholderColour { get; }
        public string FaviconPlaceholderText { get; }
        public string FaviconFilePath { get; }
        /// <summary>
        /// Only null makes this false, so an empty path still reports a favicon.
        /// </summary>
        public bool HasFavicon { get => FaviconFilePath != null; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Ignoring equal values stops repeated writes of the same state from raising extra
                // notifications.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged();
                }
            }
        }

        public DisplayUpdateLoginItem(string name = null,
                          DateTime? dateCreated = null,
                          string website = null,
                          string username = null,
                          string notes = null,
                          string faviconPlaceholderColour = null,
                          string faviconPlaceholderText = null,
                          string faviconFilePath = null)
        {
            Name = name;
            DateCreated = dateCreated;
            Website = website;
            Username = username;
            Notes = notes;
            FaviconPlaceholderColour = faviconPlaceholderColour;
            FaviconPlaceholderText = faviconPlaceholderText;
            FaviconFilePath = faviconFilePath;
        }

        // INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)

        {
            // CallerMemberName supplies the calling property's name, so a change to IsSelected
            // raises the event for "IsSelected". The null-conditional skips the call when nothing
            // is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
