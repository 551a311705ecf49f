/*
 * Holds an X and Y position and raises PropertyChanged for a coordinate only when its value
 * actually changes.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay
{
    public class FakeMouseCursorPosition : INotifyPropertyChanged
    {
        private int x;
        private int y;

        /// <summary>
        /// The field target applies NonSerialized to the event's backing field, so event
        /// subscribers are left out when the object is serialized by a serializer that honours that
        /// attribute.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public int X
        {
            get => x;
            set
            {
                // Assigning the same value returns early, so setting X to 5 twice raises only one
                // notification.
                if (x == value)
                    return;
                x = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(X)));
            }
        }

        public int Y
        {
            get => y;
            set
            {
                if (y == value)
                    return;
                y = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Y)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
