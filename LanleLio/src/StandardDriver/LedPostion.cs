using LanleLio.Mapper;
using System.ComponentModel;

namespace LanleLio.StandardDriver
{
    /// <summary>
    /// One physical position of a device's LED layout: a telemetry LED or a button, and the logical
    /// index it shows. Written "L3" or "B0", as in the layout string.
    /// </summary>
    public class LedPostion : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private LedPostionRole role;
        public LedPostionRole Role
        {
            get { return role; }
            set
            {
                if (role == value) return;
                role = value;
                OnPropertyChanged(nameof(Role));
            }
        }

        private int logicalIndex;
        public int LogicalIndex
        {
            get { return logicalIndex; }
            set
            {
                if (logicalIndex == value) return;
                logicalIndex = value;
                OnPropertyChanged(nameof(LogicalIndex));
            }
        }

        public string AsString()
        {
            return (Role == LedPostionRole.Button ? "B" : "L") + LogicalIndex;
        }

        public IMap ToMap()
        {
            if (Role == LedPostionRole.Button)
            {
                return new ButtonMap(LogicalIndex);
            }
            return new LedMap(LogicalIndex);
        }
    }
}
