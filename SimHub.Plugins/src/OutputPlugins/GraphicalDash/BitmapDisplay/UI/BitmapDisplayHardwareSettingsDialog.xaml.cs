/*
 * Screen-settings dialog whose Settings dependency property trims the framerate choices. Whenever
 * Settings changes, values above its MaximumSupportedFramerate are removed from the cbUsbd480Limit
 * list that the constructor fills.
 */
using SimHub.Plugins.UI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
	/// <summary>
	/// Logique d'interaction pour BitmapDisplayHardwareSettingsDialog.xaml
	/// </summary>
	public partial class BitmapDisplayHardwareSettingsDialog : SHDialogContentBase
	{
		public static readonly DependencyProperty SettingsProperty =
			DependencyProperty.Register("Settings", typeof(BitmapDisplaySettings), typeof(BitmapDisplayHardwareSettingsDialog),
				new PropertyMetadata(null, new PropertyChangedCallback(Settingschanged)));

		public BitmapDisplayHardwareSettingsDialog()
		{
			InitializeComponent();
			ShowOk = true;
			// Candidate framerates in descending order. Settingschanged prunes this same list
			// instance in place.
			cbUsbd480Limit.ItemsSource = new List<int> { 60, 50, 40, 30, 20, 10, 5, 1 };

			Title = "Screen settings";
		}

		public BitmapDisplaySettings Settings
		{
			get { return (BitmapDisplaySettings)GetValue(SettingsProperty); }
			set { SetValue(SettingsProperty, value); }
		}

		private static void Settingschanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as BitmapDisplayHardwareSettingsDialog;

			var lis = control.cbUsbd480Limit.ItemsSource as List<int>;

			// Removal lasts for the life of the dialog. With a maximum of 30 the list becomes 30,
			// 20, 10, 5, 1, and a later Settings with a higher maximum does not bring 60 back.
			lis.RemoveAll(i => i > control.Settings.MaximumSupportedFramerate);
		}
	}
}
