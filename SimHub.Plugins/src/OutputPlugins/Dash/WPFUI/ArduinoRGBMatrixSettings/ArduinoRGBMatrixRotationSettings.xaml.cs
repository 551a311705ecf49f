/*
 * Dialog content for editing Arduino RGB matrix settings. It binds to a SerialDashPluginSettings
 * dependency property and shows Apply and Ok buttons. Both buttons queue a dash reset on the
 * dispatcher before deferring to the base dialog behaviour, so the reset runs after the base
 * handler returns.
 */
using System.Windows;
using System.Windows.Media;
using static SimHub.Plugins.OutputPlugins.Dash.SerialDashPlugin;
using System.Windows.Controls;
using SimHub.Plugins.UI;
using TaltaZa;
using FastMember;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.ArduinoRGBMatrixSettings
{
	/// <summary>
	/// Logique d'interaction pour ArduinoRGBMatrixRotationSettings.xaml
	/// </summary>
	public partial class ArduinoRGBMatrixRotationSettings : SHDialogContentBase
	{
		public static readonly DependencyProperty SerialDashPluginSettingsProperty = DependencyProperty.Register(nameof(SerialDashPluginSettings), typeof(SerialDashPluginSettings), typeof(ArduinoRGBMatrixRotationSettings),
			new PropertyMetadata(null));

		public ArduinoRGBMatrixRotationSettings()
		{
			this.InitializeComponent();

			ShowApply = true;
			ShowOk = true;
		}

		/// <summary>
		/// Localized title, falling back to the English text when the key has no translation.
		/// </summary>
		public override string Title => WelraLix.SLoc.GetValue("ArduinoRGBMatrixSettingsDialog_Title", "Arduino RGB Matrix settings");

		public SerialDashPluginSettings SerialDashPluginSettings
		{
			get => (SerialDashPluginSettings)GetValue(SerialDashPluginSettingsProperty);
			set => SetValue(SerialDashPluginSettingsProperty, value);
		}

		public override bool Ok()
		{
			// Queued rather than run inline, so the reset happens after base.Ok has completed on
			// the UI thread.
			Dispatcher.InvokeAsync(() =>
			{
				SerialDashPlugin.Instance.ResetDash();
			});

			return base.Ok();
		}

		public override bool Apply()
		{
			Dispatcher.InvokeAsync(() =>
			{
				SerialDashPlugin.Instance.ResetDash();
			});

			return base.Apply();
		}
	}
}
