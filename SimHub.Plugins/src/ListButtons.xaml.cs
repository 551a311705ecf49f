/*
 * Provides a row of item buttons (copy, move up/down, remove) meant to sit inside an item template
 * of a list. On each click the control can edit the list itself: it finds the nearest ancestor
 * ItemsControl whose ItemsSource is an IList and acts on its own DataContext as the item. It then
 * raises a bubbling routed event, so enclosing elements can react as well. The Auto flags decide
 * whether the list edit happens, and the visibility properties decide which buttons show.
 */
using System.Collections;
using System.Windows;
using TaltaZa;
using TaltaZa.Extensions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins
{
	public partial class ListButtons : UserControl
	{
		public ListButtons()
		{
			InitializeComponent();
		}

		#region Event to parent

		/// <summary>
		/// Bubbling routing lets any ancestor subscribe to these events without a direct reference
		/// to the button row.
		/// </summary>
		public static readonly RoutedEvent CopyClickedEvent = EventManager.RegisterRoutedEvent(
			"CopyClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));

		public static readonly RoutedEvent DownClickedEvent = EventManager.RegisterRoutedEvent(
			"DownClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));

		public static readonly RoutedEvent RemoveClickedEvent = EventManager.RegisterRoutedEvent(
			"RemoveClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));

		public static readonly RoutedEvent UpClickedEvent = EventManager.RegisterRoutedEvent(
			"UpClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));

		public event RoutedEventHandler CopyClicked
		{
			add { AddHandler(CopyClickedEvent, value); }
			remove { RemoveHandler(CopyClickedEvent, value); }
		}

		public event RoutedEventHandler DownClicked
		{
			add { AddHandler(DownClickedEvent, value); }
			remove { RemoveHandler(DownClickedEvent, value); }
		}

		public event RoutedEventHandler RemoveClicked
		{
			add { AddHandler(RemoveClickedEvent, value);}
			remove { RemoveHandler(RemoveClickedEvent, value); }
		}

		public event RoutedEventHandler UpClicked
		{
			add { AddHandler(UpClickedEvent, value); }
			remove { RemoveHandler(UpClickedEvent, value); }
		}

		public bool CopyVisible
		{
			// Any exception while reading or setting visibility is swallowed, so the getter then
			// reports false and the setter does nothing.
			get { try{return btnCopy.Visibility == Visibility.Visible;} catch{ return false;}}
			set{try{btnCopy.Visibility = value ? Visibility.Visible : Visibility.Collapsed;}catch{}}
		}

		public bool ShowUpDown
		{
			// Only the down button is read; the setter always keeps both buttons in the same
			// state.
			get { try{return buttondn.Visibility == Visibility.Visible;} catch{ return false;}}
			set{try{buttondn.Visibility = value ? Visibility.Visible : Visibility.Collapsed; buttonup.Visibility = value ? Visibility.Visible : Visibility.Collapsed;}catch{}}
		}

		public bool ShowLeftRight
		{
			get { try{return buttonleft.Visibility == Visibility.Visible;} catch{ return false;}}
			set{try{buttonleft.Visibility = value ? Visibility.Visible : Visibility.Collapsed; buttonright.Visibility = value ? Visibility.Visible : Visibility.Collapsed;}catch{}}
		}

		/// <summary>
		/// When false, the matching click only raises its routed event and leaves the list to the
		/// handler.
		/// </summary>
		public bool AutoRemove { get; set; }
		public bool AutoCopy { get; set; }
		public bool AutoListOrder { get; set; }

		public void ButtonCopy_Click(object sender, RoutedEventArgs args)
		{
			if (AutoCopy)
			{
				var parent = FindParent();
				
				// The copy is inserted right after the original, e.g. an item at index 2 gets its
				// copy at index 3.
				var index = (parent.ItemsSource as IList).IndexOf(DataContext);

				(parent.ItemsSource as IList).Insert(index + 1, DataContext.JsonClone());
			}
			
			RaiseEvent(new RoutedEventArgs(CopyClickedEvent,this));
		}

		public void ButtonDown_Click(object sender, RoutedEventArgs args)
		{
			if (AutoListOrder)
			{
				var parent = FindParent();

				(parent.ItemsSource as IList).Down(DataContext);
				// After a move in a ListBox, the selected item is scrolled into view so it stays
				// visible.
				if (parent is ListBox)
				{
					(parent as ListBox).ScrollIntoView((parent as ListBox).SelectedItem);
				}
			}

			RaiseEvent(new RoutedEventArgs(DownClickedEvent, this));
		}

		/// <summary>
		/// Walks up the tree and skips ItemsControls whose ItemsSource is null or not an IList; it
		/// returns null when no ancestor qualifies.
		/// </summary>
		private ItemsControl FindParent()
		{
			var parent = GetParent(this);
			while (parent != null)
			{
				if (parent is ItemsControl)
				{
					var itemsControl = parent as ItemsControl;
					if (itemsControl.ItemsSource != null && typeof(IList).IsAssignableFrom(itemsControl.ItemsSource.GetType()))
					{
						break;
					}
				}
				parent = GetParent(parent);
			}
			return parent as ItemsControl;
		}

		public void ButtonRemove_Click(object sender, RoutedEventArgs args)
		{
			if (AutoRemove)
			{
				(FindParent().ItemsSource as IList).Remove(DataContext);
			}

			RaiseEvent(new RoutedEventArgs(RemoveClickedEvent, this));
		}

		public void ButtonUp_Click(object sender, RoutedEventArgs args)
		{
			if (AutoListOrder)
			{
				(FindParent().ItemsSource as IList).Up(DataContext);
			}

			RaiseEvent(new RoutedEventArgs(UpClickedEvent, this));
		}

		/// <summary>
		/// The object itself is tested before any parent, so a match on the starting object returns
		/// it.
		/// </summary>
		public static T FindAncestorOrSelf<T>(DependencyObject obj)
			where T : DependencyObject
		{
			while (obj != null)
			{
				T objTest = obj as T;
				if (objTest != null)
					return objTest;

				obj = GetParent(obj);
			}

			return null;
		}

		/// <summary>
		/// Content elements are not Visuals, which VisualTreeHelper.GetParent rejects, so they are
		/// resolved through ContentOperations first and then through their logical Parent.
		/// </summary>
		public static DependencyObject GetParent(DependencyObject obj)
		{
			if (obj == null)
				return null;

			ContentElement ce = obj as ContentElement;
			if (ce != null)
			{
				DependencyObject parent = ContentOperations.GetParent(ce);
				if (parent != null)
					return parent;

				FrameworkContentElement fce = ce as FrameworkContentElement;
				return fce != null ? fce.Parent : null;
			}

			return VisualTreeHelper.GetParent(obj);
		}
		#endregion
	}
}
