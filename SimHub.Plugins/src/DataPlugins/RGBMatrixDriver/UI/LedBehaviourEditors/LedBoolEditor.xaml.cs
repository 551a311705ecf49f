/*
 * Boolean editor control whose label, visibility and checked state are dependency properties that
 * its XAML can bind to. The For factory builds an editor tied to one member of a source object, so
 * changing the checked state writes back to that member, and it can also tie visibility to a
 * second member.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors {
	/// <summary>
	/// Interaction logic for LedBoolEditor.xaml
	/// </summary>
	public partial class LedBoolEditor : UserControl {
		/// <summary>
		/// Defaults to true, so an editor created without a visibleSource stays visible.
		/// </summary>
		public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(LedBoolEditor), new PropertyMetadata(true));
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedBoolEditor), new PropertyMetadata("Unset"));
		/// <summary>
		/// Two-way by default with a PropertyChanged trigger, so the plain Binding made in For
		/// pushes every toggle to the source at once.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(LedBoolEditor), new FrameworkPropertyMetadata {
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					DefaultValue = false,
				});

		public LedBoolEditor() {
			InitializeComponent();
		}

		public static LedBoolEditor For<T>(string label, T source, Expression<Func<T, object>> action, Expression<Func<T, object>> visibleSource = null) where T : class {
			var editor = new LedBoolEditor { Label = label };
			// Source is set explicitly, so the binding resolves against the given object and not
			// the control's DataContext.
			editor.SetBinding(IsCheckedProperty, new Binding(ExpressionHelper.GetMemberName(action)) { Source = source });
			if (visibleSource != null) editor.SetBinding(VisibleProperty, new Binding(ExpressionHelper.GetMemberName(visibleSource)) { Source = source });
			return editor;
		}

		public bool Visible {
			get => (bool)GetValue(VisibleProperty);
			set => SetValue(VisibleProperty, value);
		}

		public string Label {
			get => (string)GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		public bool IsChecked {
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}
	}
}
