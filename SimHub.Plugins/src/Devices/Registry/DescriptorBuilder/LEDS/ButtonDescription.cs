using System.ComponentModel;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// One button of the buttons section: its id is its position in the section, Left and Top its
    /// place on the editor picture.
    /// </summary>
    public class ButtonDescription : INotifyPropertyChanged
    {
        private int buttonId;
        private double left;
        private double top;

        public int ButtonId
        {
            get => buttonId;
            set
            {
                if (buttonId == value)
                {
                    return;
                }

                buttonId = value;
                Notify(nameof(ButtonId));
            }
        }

        public double Left
        {
            get => left;
            set
            {
                if (left == value)
                {
                    return;
                }

                left = value;
                Notify(nameof(Left));
            }
        }

        public double Top
        {
            get => top;
            set
            {
                if (top == value)
                {
                    return;
                }

                top = value;
                Notify(nameof(Top));
            }
        }

        /// <summary>The LED model and default colours the run-time buttons editor pairs with this button (not saved).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public RunTimeContext RunTimeContext { get; set; }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
