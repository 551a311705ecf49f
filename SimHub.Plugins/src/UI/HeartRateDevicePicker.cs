/*
 * Bluetooth picker for heart-rate devices: it overrides the lister factory of BluetoothPicker to
 * supply a HeartRateDeviceLister and inherits everything else.
 */
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using SimHub.Bluetooth;
using SimHub.Plugins.Styles;
using static System.String;

namespace SimHub.Plugins.UI
{
    public class HeartRateDevicePicker : BluetoothPicker
    {
        public override DeviceLister CreateLister()
        {
            return new HeartRateDeviceLister();
        }
    }
}
