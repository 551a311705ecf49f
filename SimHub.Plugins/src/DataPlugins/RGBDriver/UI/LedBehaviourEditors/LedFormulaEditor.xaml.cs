/*
 * WPF user control that edits an ExpressionValue, with a Label, a Visible flag and an
 * IEmbeddedJSProvider. Callers usually build it with the static For factory. For sets the label
 * and provider as plain values, binds Expression to a member of a source object, and can also bind
 * Visible to another member.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedFormulaEditor.xaml
		/// </summary>
		public partial class LedFormulaEditor : UserControl
		{
				/// <summary>
				/// Holds the provider handed in through For; it is assigned directly, not bound, so
				/// it does not follow later changes on the source.
				/// </summary>
				public static readonly DependencyProperty EmbeddedJSProviderProperty =
						DependencyProperty.Register("EmbeddedJSProvider", typeof(IEmbeddedJSProvider), typeof(LedFormulaEditor), new PropertyMetadata(null));

				public IEmbeddedJSProvider EmbeddedJSProvider
				{
						get { return (IEmbeddedJSProvider)GetValue(EmbeddedJSProviderProperty); }
						set { SetValue(EmbeddedJSProviderProperty, value); }
				}

				/// <summary>
				/// Plain PropertyMetadata leaves BindsTwoWayByDefault false, so the binding made in
				/// For runs one-way from source to control; replacing Expression on the control
				/// does not write a new object back.
				/// </summary>
				public static readonly DependencyProperty ExpressionProperty =
						DependencyProperty.Register("Expression", typeof(ExpressionValue), typeof(LedFormulaEditor), new PropertyMetadata(null));

				public ExpressionValue Expression
				{
						get { return (ExpressionValue)GetValue(ExpressionProperty); }
						set { SetValue(ExpressionProperty, value); }
				}

				public static readonly DependencyProperty LabelProperty =
						DependencyProperty.Register("Label", typeof(string), typeof(LedFormulaEditor), new PropertyMetadata("Unset"));

				public string Label
				{
						get { return (string)GetValue(LabelProperty); }
						set { SetValue(LabelProperty, value); }
				}

				public static readonly DependencyProperty VisibleProperty =
						DependencyProperty.Register("Visible", typeof(bool), typeof(LedFormulaEditor), new PropertyMetadata(true));

				public bool Visible
				{
						get { return (bool)GetValue(VisibleProperty); }
						set { SetValue(VisibleProperty, value); }
				}

				/// <summary>
				/// Each binding uses Source = source with the member name from the lambda as its
				/// path, so it resolves against that object rather than the DataContext.
				/// </summary>
				public static LedFormulaEditor For<T>(string label, T source, Expression<Func<T, object>> action, IEmbeddedJSProvider embeddedJSProvider, Expression<Func<T, object>> visibleSource = null) where T : class
				{
						var ledEditor = new LedFormulaEditor { Label = label, EmbeddedJSProvider = embeddedJSProvider };
						ledEditor.SetBinding(ExpressionProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(action)) { Source = source });
						// When visibleSource is null, Visible stays at its default of true.
						if (visibleSource != null)
						{
								ledEditor.SetBinding(VisibleProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(visibleSource)) { Source = source });
						}

						return ledEditor;
				}

				public LedFormulaEditor()
				{
						InitializeComponent();
				}
		}
}
