/*
 * Settings page for a wind device, bound to its WindBaseDeviceAdapter through a dependency
 * property, with a combo box whose items are the output's serial numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public partial class WindDeviceSettingsUI : UserControl
    {
        public WindDeviceSettingsUI()
        {
            InitializeComponent();
        }


        public WindBaseDeviceAdapter WindBaseAdapter
        {
            get { return (WindBaseDeviceAdapter)GetValue(WindBaseAdapterProperty); }
            set { SetValue(WindBaseAdapterProperty, value); }
        }

        #region DependencyProperties
        // Using a DependencyProperty as the backing store for WindBaseAdapter.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WindBaseAdapterProperty =
            DependencyProperty.Register("WindBaseAdapter", typeof(WindBaseDeviceAdapter), typeof(WindDeviceSettingsUI), new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Rebuilt every time the list opens, so newly reported serial numbers appear; with
        /// VirtualWindDeviceOutput the list is "123" and "345".
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            var list = new List<string>();

            foreach (var port in WindBaseAdapter.Output.GetSerialNumbers())
            {
                list.Add(port);
            }
            // A new list each time gives ItemsSource a new reference, so the combo box reloads its
            // items.
            cb.ItemsSource = list;
        }

    }
}
