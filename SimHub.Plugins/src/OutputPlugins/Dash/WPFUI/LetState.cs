/*
 * Holds one bindable brush and raises PropertyChanged only when a different brush is assigned.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    using System.ComponentModel;
    using System.Windows.Media;

    public class LetState : INotifyPropertyChanged
    {
        private SolidColorBrush _color;


        public SolidColorBrush Color
        {
            get => _color;
            set
            {
                // Static Equals treats two nulls as equal, so assigning null twice raises no
                // event.
                if (Equals(_color, value))
                {
                    return;
                }

                _color = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Keeps subscribers out of the serialized state of the object.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
