using System;
using System.ComponentModel;

namespace GameReaderCommon.Launcher.Default
{
    /// <summary>
    /// One value of a RadioButtonListAdapter and whether it is picked; IsSelectedChanged is raised
    /// when the pick changes.
    /// </summary>
    public class RadioButtonListAdapterItem<T> : INotifyPropertyChanged
    {
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler IsSelectedChanged;

        public RadioButtonListAdapterItem(T value, bool isSelected)
        {
            Value = value;
            // The field is set directly, so the initial value raises no events.
            this.isSelected = isSelected;
        }

        public T Value { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value raises nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    // PropertyChanged is raised first, then IsSelectedChanged.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    IsSelectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
