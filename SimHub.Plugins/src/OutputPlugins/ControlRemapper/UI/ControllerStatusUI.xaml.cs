/*
 * Code-behind for a small status control with two bindable dependency properties, a
 * ControllerStatus and a VJoyConflict flag; it has no logic beyond loading its XAML.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllerStatusUI.xaml
    /// </summary>
    public partial class ControllerStatusUI : UserControl
    {
        /// <summary>
        /// Defaults are ControllerStatus.None and false, so an unbound instance reports no status
        /// and no conflict.
        /// </summary>
        public static readonly DependencyProperty ControllerStatusProperty = DependencyProperty.Register("ControllerStatus", typeof(ControllerStatus), typeof(ControllerStatusUI), new PropertyMetadata(ControllerStatus.None));
        public static readonly DependencyProperty VJoyConflictProperty = DependencyProperty.Register("VJoyConflict", typeof(bool), typeof(ControllerStatusUI), new PropertyMetadata(false));

        public ControllerStatusUI()
        {
            InitializeComponent();
        }

        public ControllerStatus ControllerStatus
        {
            get
            {
                return (ControllerStatus)GetValue(ControllerStatusProperty);
            }
            set
            {
                SetValue(ControllerStatusProperty, value);
            }
        }

        public bool VJoyConflict
        {
            get
            {
                return (bool)GetValue(VJoyConflictProperty);
            }
            set
            {
                SetValue(VJoyConflictProperty, value);
            }
        }
    }
}
