/*
 * Code-behind for a user control that carries a FormulaShiftGroupContainer in a Container
 * dependency property.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public partial class FormulaShiftGroup : UserControl
    {
        public FormulaShiftGroupContainer Container
        {
            get => (FormulaShiftGroupContainer)GetValue(ContainerProperty);
            set => SetValue(ContainerProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so Container defaults to null; the wrapper only forwards to
        /// GetValue/SetValue, so bindings bypassing it behave the same.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register(nameof(Container), typeof(FormulaShiftGroupContainer), typeof(FormulaShiftGroup));

        public FormulaShiftGroup()
        {
            InitializeComponent();
        }
    }
}
