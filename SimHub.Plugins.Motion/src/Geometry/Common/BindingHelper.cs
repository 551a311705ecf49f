/*
 * Sets a two-way WPF binding from an element's dependency property to a path on an
 * INotifyPropertyChanged source. It sets the binding again each time the source reports a change
 * to the path's first segment.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public static class BindingHelper
    {
        public static void Bind(DependencyObject element, DependencyProperty property, INotifyPropertyChanged source, string path)
        {
            Binding binding = new Binding(path)
            {
                Source = source,
                Mode = BindingMode.TwoWay,
                NotifyOnTargetUpdated = true
            };

            BindingOperations.SetBinding(element, property, binding);

            source.PropertyChanged += (s, e) =>
            {
                // For a path "Input.Pitch", only an "Input" change rebinds. For a single-segment
                // path such as "Pitch", a "Pitch" change rebinds.
                if (e.PropertyName == path.Split('.')[0])
                {
                    BindingOperations.SetBinding(element, property, new Binding(path) { Source = source, Mode = BindingMode.TwoWay });
                }
                
            };
        }
    }

}
