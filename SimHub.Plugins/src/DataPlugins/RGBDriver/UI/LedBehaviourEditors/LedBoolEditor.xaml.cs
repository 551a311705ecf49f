/*
 * WPF user control that edits one boolean through IsChecked, with a Label and a Visible flag.
 * Callers usually build it with the static For factory. For takes a label, a source object and
 * member-selecting lambdas, and binds IsChecked, and optionally Visible, straight to members of
 * that object. Because IsChecked binds two-way by default, toggling the control writes back to the
 * source member as soon as it changes.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedBoolEditor.xaml
		/// </summary>
		public partial class LedBoolEditor : UserControl
		{
				public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(LedBoolEditor), new PropertyMetadata(true));
				public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(LedBoolEditor), new PropertyMetadata("Unset"));

				public bool Visible
				{
						get { return (bool)GetValue(VisibleProperty); }
						set { SetValue(VisibleProperty, value); }
				}

				public string Label
				{
						get { return (string)GetValue(LabelProperty); }
						set { SetValue(LabelProperty, value); }
				}

				/// <summary>
				/// Two-way by default with PropertyChanged as the update trigger, so the For
				/// binding, which leaves Mode unset, pushes each change to the source at once
				/// instead of waiting for focus loss.
				/// </summary>
				public static readonly DependencyProperty IsCheckedProperty =
					DependencyProperty.Register("IsChecked", typeof(bool), typeof(LedBoolEditor), new FrameworkPropertyMetadata()
					{
							BindsTwoWayByDefault = true,
							DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
							DefaultValue = false
					});

				public bool IsChecked
				{
						get { return (bool)GetValue(IsCheckedProperty); }
						set { SetValue(IsCheckedProperty, value); }
				}

				/// <summary>
				/// The member name pulled from the lambda becomes the binding path, and Source pins
				/// it to the given object, so the control's DataContext plays no part.
				/// </summary>
				public static LedBoolEditor For<T>(string label, T source, Expression<Func<T, object>> action, Expression<Func<T, object>> visibleSource = null) where T : class
				{
						var ledEditor = new LedBoolEditor { Label = label };
						ledEditor.SetBinding(IsCheckedProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(action)) { Source = source });
						// Visibility binding is optional; without it Visible keeps its default of
						// true.
						if (visibleSource != null)
						{
								ledEditor.SetBinding(VisibleProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(visibleSource)) { Source = source });
						}

						return ledEditor;
				}

				public LedBoolEditor()
				{
						InitializeComponent();
				}
		}
}
