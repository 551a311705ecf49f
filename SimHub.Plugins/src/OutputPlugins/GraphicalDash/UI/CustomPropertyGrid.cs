/*
 * Extends the Xceed property grid so a property can be disabled by a condition method on the
 * edited object. After a new object is selected, and after every value change, each property
 * marked with CanEditPropertyMethod has its named method called through reflection, and the bool
 * result sets the item's enabled state. Callers can also replace the template of the inner items
 * control.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Placed on a property of the edited object. MethodName is looked up as a public or non-public
    /// instance method with no parameters, and its bool result decides whether that property can be
    /// edited.
    /// </summary>
    public class CanEditPropertyMethod : System.Attribute
    {
        public string MethodName { get; }

        public CanEditPropertyMethod(string methodName)
        {
            MethodName = methodName;
        }
    }

    internal class CustomPropertyGrid : Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid
    {

        static CustomPropertyGrid()
        {
            // Points the default style key at the base grid type, so the stock Xceed style and
            // template are used rather than a style keyed to this subclass.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomPropertyGrid), new FrameworkPropertyMetadata(typeof(Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)));
        }

        public CustomPropertyGrid() : base()
        {
            this.PropertyValueChanged += CustomPropertyGrid_PropertyValueChanged;
        }

        private void CustomPropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            UpdateFieldsVisibility();
        }

        protected override void OnSelectedObjectChanged(object oldValue, object newValue)
        {
            base.OnSelectedObjectChanged(oldValue, newValue);

            UpdateFieldsVisibility();
        }

        /// <summary>
        /// Every item is re-checked, because one edit can change whether another property may be
        /// edited. Items without the attribute, or whose named method is not found, keep their
        /// current enabled state.
        /// </summary>
        private void UpdateFieldsVisibility()
        {
            for (var i = 0; i < Properties.Count; i++)
            {
                var pi = Properties[i];

                //Find the property corresponding to the item
                if (pi.Instance != null && pi.PropertyName != null)
                {
                    var prop = pi.Instance.GetType().GetProperty(pi.PropertyName);
                    if (prop != null)
                    {
                        //Find an attribute on the property, which names the edit condition method
                        var attr = prop.GetCustomAttribute<CanEditPropertyMethod>();
                        if (attr != null)
                        {
                            //Find the corresponding method on the object
                            var conditionMethod = pi.Instance.GetType().GetMethod(attr.MethodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                            if (conditionMethod != null)
                            {
                                //Invoke the method and set the new enabled state for the property
                                pi.IsEnabled = (bool)conditionMethod.Invoke(pi.Instance, null);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            propertyItemsControl = GetTemplateChild("PART_PropertyItemsControl") as PropertyItemsControl;
            // Keeps the template already on the control when no PropertyItemsControlTemplate was
            // assigned before the template was applied.
            propertyItemsControl.Template = PropertyItemsControlTemplate ?? propertyItemsControl.Template;
        }
        public ControlTemplate PropertyItemsControlTemplate { get; set; }

        private PropertyItemsControl propertyItemsControl;
    }
}
