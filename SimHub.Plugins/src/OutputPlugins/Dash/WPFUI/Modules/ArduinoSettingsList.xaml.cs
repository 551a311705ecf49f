/*
 * List of Arduino device settings. Remove, up and down buttons edit the MultipleUsbSettings
 * collection of the HardwareSettingsModel in DataContext, using the clicked element's
 * PDashSettings. Item-level RemoveClicked events are also forwarded unchanged. The handlers assume
 * DataContext is a HardwareSettingsModel; otherwise they throw NullReferenceException.
 */
using SerialDash;
using System;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.Modules
{
	/// <summary>
	/// Logique d'interaction pour ArduinoSettingsList.xaml
	/// </summary>
	public partial class ArduinoSettingsList : UserControl
	{
		public static readonly DependencyProperty IsMultipleModeProperty = DependencyProperty.Register("IsMultipleMode", typeof(bool), typeof(ArduinoSettingsList),
			new PropertyMetadata(false));
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(ArduinoSettingsList),
			new PropertyMetadata());

		public event EventHandler<PDashSettings> RemoveClicked;

		public ArduinoSettingsList()
		{
			InitializeComponent();
		}

		public bool IsMultipleMode { get => (bool)GetValue(IsMultipleModeProperty);
			set => SetValue(IsMultipleModeProperty, value); }

		/// <summary>
		/// Removes the item directly from the collection, unlike removeClicked_Click, which only
		/// re-raises the event for a parent to handle.
		/// </summary>
		private void multiButtons_RemoveClicked(object sender, RoutedEventArgs e)
		{
			(DataContext as HardwareSettingsModel).MultipleUsbSettings.Remove((sender as FrameworkElement).DataContext as PDashSettings);
		}

		private void multiButtons_UpClicked(object sender, RoutedEventArgs e)
		{
			(DataContext as HardwareSettingsModel).MultipleUsbSettings.Up((sender as FrameworkElement).DataContext as PDashSettings);
		}
		private void multiButtons_DownClicked(object sender, RoutedEventArgs e)
		{
			(DataContext as HardwareSettingsModel).MultipleUsbSettings.Down((sender as FrameworkElement).DataContext as PDashSettings);
		}

		public object ItemsSource { get => GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value); }

		/// <summary>
		/// Keeps the original sender, so listeners see the item control rather than this list.
		/// </summary>
		private void removeClicked_Click(object sender, PDashSettings e)
		{
			RemoveClicked?.Invoke(sender, e);
		}
	}
}
