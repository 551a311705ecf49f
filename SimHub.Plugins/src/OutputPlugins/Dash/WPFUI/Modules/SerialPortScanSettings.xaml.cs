/*
 * Serial port scan settings panel bound to a HardwareSettingsModel. It switches scan mode between
 * whitelist and blacklist. It forgets a port by removing its name from both lists, matched
 * case-insensitively. Apply clicks are re-raised with this control as sender.
 */
using ACSerialDash.Core;
using SerialDash;
using System;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.Modules
{
	/// <summary>
	/// Logique d'interaction pour SerialPortScanSettings.xaml
	/// </summary>
	public partial class SerialPortScanSettings : UserControl
	{
		public static readonly DependencyProperty HardwareSettingsModelProperty = DependencyProperty.Register(nameof(HardwareSettingsModel), typeof(HardwareSettingsModel), typeof(SerialPortScanSettings),
			new PropertyMetadata(null));

		public event EventHandler<RoutedEventArgs> ApplyClicked;

		public SerialPortScanSettings()
		{
			this.InitializeComponent();
		}

		private void apply_Click(object sender, RoutedEventArgs e)
		{
			ApplyClicked?.Invoke(this, e);
		}

		private void SHLinkButtonInline_Click(object sender, RoutedEventArgs e)
		{
			
		}

		public HardwareSettingsModel HardwareSettingsModel
		{
			get => (HardwareSettingsModel)GetValue(HardwareSettingsModelProperty);
			set => SetValue(HardwareSettingsModelProperty, value);
		}

		/// <summary>
		/// Removes every entry in both lists that equals the port name ignoring case, e.g. "com3"
		/// also removes "COM3". It then clears WhiteListCollection.
		/// </summary>
		private void ForgetClick(object sender, RoutedEventArgs e)
		{
			var port = (sender as FrameworkElement).DataContext  as SerialPortWrapper;
			var portName = port.Name;

			HardwareSettingsModel.Settings.WhiteList.RemoveAll(i => portName.Equals(i, StringComparison.InvariantCultureIgnoreCase));
			HardwareSettingsModel.Settings.BlackList.RemoveAll(i => portName.Equals(i, StringComparison.InvariantCultureIgnoreCase));
			HardwareSettingsModel.Settings.WhiteListCollection = null;
			HardwareSettingsModel.Settings.WhiteListCollection = null;
		}

		/// <summary>
		/// Only the mode changes here; the white and black lists themselves are left untouched.
		/// </summary>
		private void enableWhiteList(object sender, RoutedEventArgs e)
		{
			HardwareSettingsModel.Settings.ScanMode = SerialScanMode.WhiteList;
		}
		private void enableBlackList(object sender, RoutedEventArgs e)
		{
			HardwareSettingsModel.Settings.ScanMode = SerialScanMode.BlackList;
		}
	}
}
