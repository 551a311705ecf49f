/*
 * Wraps a WPF Control for data binding, holding it as a read-only property and giving derived
 * classes a helper that raises PropertyChanged with ready-made event args.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Base
{
    public class ControlContainer : INotifyPropertyChanged
    {
        public Control Control { get; }

        public ControlContainer(Control control)
        {
            Control = control;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
