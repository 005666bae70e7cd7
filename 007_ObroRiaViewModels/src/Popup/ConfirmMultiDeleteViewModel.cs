namespace ObroRia.ViewModels.Popup
{
    /// <summary>
    /// Asks to confirm the permanent delete of Count items.
    /// </summary>
    public class ConfirmMultiDeleteViewModel : ObroRiaViewModel
    {
        private int _count;

        public int Count
        {
            get => _count;
            set
            {
                if (value != _count)
                {
                    _count = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
