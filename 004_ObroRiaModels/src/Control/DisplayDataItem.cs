using System.ComponentModel;

namespace ObroRia.Models.Control
{
    /// <summary>
    /// A list entry: what the list shows (DisplayItem) beside the data it stands for (DataItem).
    /// </summary>
    public class DisplayDataItem<TDisplay, TData> : INotifyPropertyChanged
    {
        private TDisplay _displayItem;

        public DisplayDataItem(TDisplay vaultItem, TData item)
        {
            _displayItem = vaultItem;
            DataItem = item;
        }

        public TDisplay DisplayItem
        {
            get => _displayItem;
            set
            {
                _displayItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItem)));
            }
        }

        public TData DataItem { get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
