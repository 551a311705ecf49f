/*
 * A WPF user control that exposes an AreaBuilderProfile as a dependency property, so XAML can bind
 * a profile into the control's view.
 */
using Simhub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI.Damper;
using SimHub.Plugins.UI.LedLinear;
using System.Windows;
using System.Windows.Controls;

namespace Simhub.Plugins.SimuLight.UI {
    /// <summary>
    /// Logica di interazione per AreaBuilderProfileControl.xaml
    /// </summary>
    public partial class AreaBuilderProfileControl : UserControl {
		/// <summary>
		/// Defaults to null, so the control has no profile until one is bound or assigned.
		/// </summary>
		public static readonly DependencyProperty AreaBuilderProfileProperty = DependencyProperty
			.Register("AreaBuilderProfile", typeof(AreaBuilderProfile), typeof(AreaBuilderProfileControl), new PropertyMetadata(null));

		public AreaBuilderProfileControl() {
			InitializeComponent();
		}
		public AreaBuilderProfile AreaBuilderProfile {
			get {
				// Returns null while no profile is set.
				return (AreaBuilderProfile)GetValue(AreaBuilderProfileProperty);
			}
			set {
				SetValue(AreaBuilderProfileProperty, value);
			}
		}
	}
}
