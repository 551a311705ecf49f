/*
 * Code-behind for a header user control that carries a ControllerDescription as a dependency
 * property, so its XAML and the hosting view can bind to it; beyond loading its XAML it holds no
 * logic, and the description starts null.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllerHeader.xaml
    /// </summary>
    public partial class ControllerHeader : UserControl
    {
        public static readonly DependencyProperty ControllerDescriptionProperty = DependencyProperty.Register("ControllerDescription", typeof(ControllerDescription), typeof(ControllerHeader), new PropertyMetadata(null));

        public ControllerHeader()
        {
            InitializeComponent();
        }

        

        public ControllerDescription ControllerDescription
        {
            get
            {
                return (ControllerDescription)GetValue(ControllerDescriptionProperty);
            }
            set
            {
                SetValue(ControllerDescriptionProperty, value);
            }
        }
    }
}
