/*
 * A WPF user control whose code-behind loads its XAML and exposes one bindable Buttons collection
 * of ButtonMap items for the markup to display.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllerMappingUI.xaml
    /// </summary>
    public partial class ControllerMappingUI : UserControl
    {
        public ControllerMappingUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so a parent can bind a collection into it; with the
        /// null default the markup shows nothing until one is set.
        /// </summary>
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(nameof(Buttons), typeof(IEnumerable<ButtonMap>), 
            typeof(ControllerMappingUI), new PropertyMetadata(null));

        public IEnumerable<ButtonMap> Buttons
        {
            get { return (IEnumerable<ButtonMap>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }
    }
}
