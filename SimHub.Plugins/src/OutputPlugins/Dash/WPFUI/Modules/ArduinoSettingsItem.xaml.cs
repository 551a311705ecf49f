/*
 * One device row in the Arduino settings UI. It fills the baud-rate combo box with the
 * controller's speed modes. After a Yes on the confirmation prompt, it raises RemoveClicked with
 * the clicked element's PDashSettings.
 */
using SerialDash;
using System;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.Modules
{
	/// <summary>
	/// Logique d'interaction pour ArduinoSettingsItem.xaml
	/// </summary>
	public partial class ArduinoSettingsItem : UserControl
	{
		public static readonly DependencyProperty IsMultipleModeProperty = DependencyProperty.Register("IsMultipleMode", typeof(bool), typeof(ArduinoSettingsItem),
			new PropertyMetadata(false));

		public event EventHandler<PDashSettings> RemoveClicked;

		public ArduinoSettingsItem()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Items are set when the combo box initializes, so the list is in place before bindings
		/// select a value.
		/// </summary>
		private void ComboBoxBaudRate_Initialized(object sender, System.EventArgs e)
		{
			(sender as ComboBox).ItemsSource = SerialDashController.GetSpeedModes();
		}

		public bool IsMultipleMode { get => (bool)GetValue(IsMultipleModeProperty);
			set => SetValue(IsMultipleModeProperty, value); }

		private void forget_Click(object sender, RoutedEventArgs e)
		{
			if (System.Windows.MessageBox.Show(Window.GetWindow(this),
				"Are you sure to want to delete this device ?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// The payload is null when the button's DataContext is not a PDashSettings.
				RemoveClicked?.Invoke(this, (sender as FrameworkElement).DataContext as PDashSettings);
			}
		}
	}
}
