/*
 * Provides the editing surface for a ConfigurablePhysicalMapper that is supplied through a
 * dependency property, with button handlers that act on its Map collection. A test click flags one
 * map entry for 1.5 seconds. Delete removes the entry behind the clicked element, add appends a
 * blank ConfigurableMap, and copy puts the mapper's text form on the clipboard. Every handler
 * dereferences ConfigurablePhysicalMapper, so it must be bound before any button is used.
 */
using LanleLio.Mapper;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour ConfigurablePhysicalMapperEditor.xaml
    /// </summary>
    public partial class ConfigurablePhysicalMapperEditor : UserControl
    {
        public ConfigurablePhysicalMapperEditor()
        {
            InitializeComponent();
        }

        public ConfigurablePhysicalMapper ConfigurablePhysicalMapper
        {
            get { return (ConfigurablePhysicalMapper)GetValue(ConfigurablePhysicalMapperProperty); }
            set { SetValue(ConfigurablePhysicalMapperProperty, value); }
        }

        public static readonly DependencyProperty ConfigurablePhysicalMapperProperty =
            DependencyProperty.Register("ConfigurablePhysicalMapper", typeof(ConfigurablePhysicalMapper), typeof(ConfigurablePhysicalMapperEditor), new PropertyMetadata(null));

        private async void test_click(object sender, RoutedEventArgs e)
        {
            // The entry is taken from the clicked element's data context, so each row's button
            // acts on its own item rather than on a selection.
            ConfigurableMap cm = (sender as FrameworkElement).GetDataContext<ConfigurableMap>();
            cm.TestSince = DateTime.Now;
            cm.Test = true;
            // Awaiting returns control to the UI thread instead of blocking it. If the button is
            // clicked twice within 1.5 s, the first click's continuation still clears Test at its
            // own deadline.
            await Task.Delay(1500);
            cm.Test = false;
        }

        private void delete_click(object sender, RoutedEventArgs e)
        {
            ConfigurableMap cm = (sender as FrameworkElement).GetDataContext<ConfigurableMap>();
            this.ConfigurablePhysicalMapper.Map.Remove(cm);
        }

        private void addmap_click(object sender, RoutedEventArgs e)
        {
            this.ConfigurablePhysicalMapper.Map.Add(new ConfigurableMap());
        }

        private void copymap_click(object sender, RoutedEventArgs e)
        {
            // The clipboard receives exactly the text that GetString returns.
            Clipboard.SetText(this.ConfigurablePhysicalMapper.GetString());
        }
    }
}
