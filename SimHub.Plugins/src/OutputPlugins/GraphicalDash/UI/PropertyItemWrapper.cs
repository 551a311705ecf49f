using System.Linq;
using System.Windows;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// A property grid row seen as a bindable property: the object it edits, the property's name,
    /// and the element its binding editor opens over.
    /// </summary>
    public class PropertyItemWrapper
    {
        public PropertyItemWrapper(PropertyItem propertyItem, FrameworkElement owner)
        {
            Bindable = propertyItem.Instance as IBindable;
            PropertyName = propertyItem.PropertyDescriptor?.Name ?? propertyItem.PropertyName;
            Owner = owner;
        }

        public IBindable Bindable { get; }

        public string PropertyName { get; }

        public FrameworkElement Owner { get; }

        /// <summary>
        /// The edited object takes bindings and the property is one of its bindable properties.
        /// </summary>
        public bool CanBeBound => Bindable != null && Bindable.BindableProperties.Any(p => p.Name == PropertyName);
    }
}
