/*
 * Pairs a target car class name with a WPF color; the palette matches entries by that name and
 * clears its cache when an entry reports a change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace GameReaderCommon.GameSettings.Car
{
    public class ColorAssignement : INotifyPropertyChanged
    {
        public string Target { get; set; }
        public Color Color { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
