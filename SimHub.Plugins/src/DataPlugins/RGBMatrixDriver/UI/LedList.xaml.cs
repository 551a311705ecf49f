/*
 * A list view of LED containers. Settings and Collection are dependency properties, so XAML can
 * bind them. Duplicate, reset and copy requests from item headers go to the IMatrixContainerGroup
 * found in this control's data context, with the sender passed as the container to act on.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
	using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
	using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

	public partial class LedList
	{
		/// <summary>
		/// Both properties are registered without metadata, so they default to null and run no
		/// change callback.
		/// </summary>
		public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(MatrixSettings), typeof(LedList));
		public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection", typeof(ObservableCollection<MatrixContainerBase>), typeof(LedList));

		public LedList ()
		{
			this.InitializeComponent ();
		}

		public MatrixSettings Settings
		{
			get => (MatrixSettings)GetValue (SettingsProperty);
			set => SetValue (SettingsProperty, value);
		}

		/// <summary>
		/// Because of the as cast, a sender that is not a MatrixContainerBase reaches CloneLeds as
		/// null; the reset and copy handlers below work the same way.
		/// </summary>
		private void EffectListHeader_DuplicateClicked (object sender, EventArgs e)
		{
			System.Windows.ViewModelExtensions.GetDataContext<IMatrixContainerGroup>(this).CloneLeds(sender as MatrixContainerBase);
		}

		/// <summary>
		/// The null-conditional chain makes a click do nothing when the sender is not a
		/// FrameworkElement or has no container in its data context.
		/// </summary>
		private void EnableEffectButton_Click (object sender, RoutedEventArgs e)
		{
			(sender as FrameworkElement)?.GetDataContext<MatrixContainerBase> ()?.Enable ();
		}

		private void EffectListHeader_ResetClicked (object sender, EventArgs e)
		{
			System.Windows.ViewModelExtensions.GetDataContext<IMatrixContainerGroup>(this).ResetLeds(sender as MatrixContainerBase);
		}

		private void EffectListHeader_CopyClicked (object sender, EventArgs e)
		{
			System.Windows.ViewModelExtensions.GetDataContext<IMatrixContainerGroup>(this).CopyLeds(sender as MatrixContainerBase);
		}

		public ObservableCollection<MatrixContainerBase> Collection
		{
			get => (ObservableCollection<MatrixContainerBase>)GetValue (CollectionProperty);
			set => SetValue (CollectionProperty, value);
		}
	}
}
