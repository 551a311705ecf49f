/*
 * The header row shown for one LED container. Double-clicking the label swaps it for a text box to
 * edit the description, and Enter or losing focus swaps back. The mouse wheel moves a 0–100
 * slider. Delete asks for confirmation first. Duplicate, reset and copy go through the container's
 * Parent. Shift-click toggles this container's selection, and a plain click clears the selection
 * of all siblings. The context-menu items select, invert, delete, expand or collapse across
 * Parent.LedContainers.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using MahApps.Metro.IconPacks;
	using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
	using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
	using SimHub.Plugins.Styles;
	using TaltaZa.Extensions;
	using WelraLix;

	public partial class LedListHeader
	{
		public LedListHeader ()
		{
			this.InitializeComponent ();
		}

		public event EventHandler DeleteClicked;

		public event EventHandler DuplicateClicked;

		public event EventHandler ResetClicked;

		public event EventHandler CopyClicked;

		/// <summary>
		/// Unsubscribing first means a slider that raises Loaded more than once still ends up with
		/// exactly one wheel handler.
		/// </summary>
		private void Slider_Loaded (object sender, RoutedEventArgs e)
		{
			(sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
			(sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
		}

		/// <summary>
		/// One wheel notch usually reports Delta 120. With SmallChange 1, one notch up adds 1 and
		/// two notches down (Delta -240) subtract 2. The result is clamped to 0–100 whatever the
		/// slider's own Minimum and Maximum are.
		/// </summary>
		private void Slider_PreviewMouseWheel (object sender, MouseWheelEventArgs e)
		{
			(sender as Slider).Value = MathExtensions.Clamp ((sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120.0, 0, 100);
		}

		private void TextBox_LostFocus (object sender, RoutedEventArgs e)
		{
			txtDescription.Visibility = Visibility.Collapsed;
			lblDescription.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Only a double click starts editing, but every press is marked handled so that none of
		/// them route further.
		/// </summary>
		private void Label_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				txtDescription.Visibility = Visibility.Visible;
				lblDescription.Visibility = Visibility.Collapsed;
				txtDescription.Focus ();
			}

			e.Handled = true;
		}

		/// <summary>
		/// Only Return ends editing here; other keys, Escape included, leave the text box showing.
		/// </summary>
		private void TxtDescription_KeyDown (object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				txtDescription.Visibility = Visibility.Collapsed;
				lblDescription.Visibility = Visibility.Visible;
			}
		}

		private async void deleteEffectIcon_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
			if (await SHMessageBox.Show (SLoc.GetValue ("ShakeItSettings_DeleteEffectMessage"), SLoc.GetValue ("ShakeItSettings_DeleteEffectTitle"),
				    MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
			{
				// The container is removed from its parent's LedContainers, not from a collection
				// held by this control.
				System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this)?.Parent.LedContainers.Remove(System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this));
			}
			e.Handled = true;
		}

		private void Label_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// With no container in the data context the handler returns early and leaves the press
		/// unhandled.
		/// </summary>
		private void duplicateEffectIcon_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
			if (db == null)
			{
				return;
			}

			db.Parent.CloneLeds (this.DataContext as MatrixContainerBase);
			e.Handled = true;
		}

		private void resetEffectIcon_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
			if (db == null)
			{
				return;
			}

			db.Parent.ResetLeds (this.DataContext as MatrixContainerBase);
			e.Handled = true;
		}

		private void copyEffectIcon_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
            if (db == null)
			{
				return;
			}

			db.Parent.CopyLeds (this.DataContext as MatrixContainerBase);
			e.Handled = true;
		}

		private void dragLeave (object sender, DragEventArgs e)
		{
		}

		private void dragOver (object sender, DragEventArgs e)
		{
		}

		/// <summary>
		/// A left press is always marked handled, but it toggles IsSelected only while either Shift
		/// key is down.
		/// </summary>
		private void Border_PreviewMouseDown (object sender, MouseButtonEventArgs e)
		{
			#region shift left mouse select effect

			if (e.ChangedButton == MouseButton.Left)
			{
				if (Keyboard.IsKeyDown (Key.LeftShift) ||
				    Keyboard.IsKeyDown (Key.RightShift))
				{
					System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this).IsSelected = !System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this).IsSelected;
				}

				e.Handled = true;
			}

			#endregion
		}

		/// <summary>
		/// A left release without Shift clears IsSelected on every sibling, this container
		/// included. Selection made by shift-click therefore survives only as long as Shift is held
		/// on release.
		/// </summary>
		private void Border_PreviewMouseUp (object sender, MouseButtonEventArgs e)
		{
			#region normal left mouse deselect all effects

			if (e.ChangedButton == MouseButton.Left &&
			    !Keyboard.IsKeyDown (Key.LeftShift) &&
			    !Keyboard.IsKeyDown (Key.RightShift))
			{
				var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
				if (db == null)
				{
					return;
				}

				db.Parent.LedContainers.ToList ().ForEach (i => i.IsSelected = false);
				e.Handled = true;
			}

			#endregion
		}

		private void miDeleteSelection (object sender, RoutedEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
            if (db == null)
			{
				return;
			}

			// ToList takes a snapshot of the selected items first, so each Remove runs without
			// enumerating the collection it changes.
			db.Parent.LedContainers.Where (i => i.IsSelected).ToList ().ForEach (i => System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this)?.Parent.LedContainers.Remove (i));
		}

		private void miSelectAll (object sender, RoutedEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
            if (db == null)
			{
				return;
			}

			db.Parent.LedContainers.ToList ().ForEach (i => i.IsSelected = true);
		}

		private void miReverseSelection (object sender, RoutedEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
            if (db == null)
			{
				return;
			}

			// Each container's flag is inverted on its own, so with three items where only the
			// first is selected, the result has the second and third selected.
			db.Parent.LedContainers.ToList ().ForEach (i => i.IsSelected = !i.IsSelected);
		}

		private void miDeployAll (object sender, RoutedEventArgs e)
		{
            // Unlike the other menu handlers, these two do not null-check the IContainerChilds
            // data context.
            var db = System.Windows.ViewModelExtensions.GetDataContext<IContainerChilds>(this);
            db.Expand ();
		}

		private void miCloseAll (object sender, RoutedEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<IContainerChilds>(this);
            db.Collapse ();
		}

		private void mouseDown (object sender, MouseButtonEventArgs e)
		{
            var db = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainerBase>(this);
			// The press needs no particular button; ShowPosition runs whenever a container is in
			// the data context.
			db?.ShowPosition ();
		}
	}
}
