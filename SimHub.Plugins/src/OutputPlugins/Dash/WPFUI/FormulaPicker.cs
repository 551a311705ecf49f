/*
 * Provides WPF controls that show a formula expression and open a binding editor dialog to change
 * it. The two thin subclasses only select their own default style. FormulaPickerBase holds the
 * dependency properties, finds the named template parts, and copies the edited formula back into
 * the bound ExpressionValue when the dialog is accepted. The template's text box is kept in step
 * both when a new Expression object is assigned and after an edit changes the existing one.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public class FormulaPicker : FormulaPickerBase
    {
        /// <summary>
        /// Points the default style key at this type, so the theme's FormulaPicker style, not the
        /// base one, supplies the template.
        /// </summary>
        static FormulaPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormulaPicker), new FrameworkPropertyMetadata(typeof(FormulaPicker)));
        }
        
    }

    public class FormulaPickerButton : FormulaPickerBase
    {
        /// <summary>
        /// Same as FormulaPicker, but selects the button-style template.
        /// </summary>
        static FormulaPickerButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormulaPickerButton), new FrameworkPropertyMetadata(typeof(FormulaPickerButton)));
        }
    }

    public class FormulaPickerBase : Control
    {
        public static readonly DependencyProperty EditPropertyNameProperty = DependencyProperty.Register("EditPropertyName", typeof(string), typeof(FormulaPickerBase), new PropertyMetadata(""));

        public static readonly DependencyProperty EmbeddedJSProviderProperty = DependencyProperty.Register("EmbeddedJSProvider", typeof(IEmbeddedJSProvider), typeof(FormulaPickerBase), new PropertyMetadata(null));

        /// <summary>
        /// The change callback refreshes the text box only when a different ExpressionValue object
        /// is assigned; edits made in place by the editor are shown by ButtonEdit_Click itself.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register("Expression", typeof(SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.ExpressionValue), typeof(FormulaPickerBase), new PropertyMetadata(null, expressionchanged));

        public static readonly DependencyProperty ExtraJavascriptsExtensionsDirectoryProperty = DependencyProperty.Register("ExtraJavascriptsExtensionsDirectory", typeof(string), typeof(FormulaPickerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty NCalcEngineProperty = DependencyProperty.Register("NCalcEngine", typeof(SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase), typeof(FormulaPickerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty VariablesContainerProperty = DependencyProperty.Register("VariablesContainer", typeof(SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer), typeof(FormulaPickerBase), new PropertyMetadata(null));

        /// <summary>
        /// IsColorArray, ColorRows and ColorColumns are only passed on to the editor's binding
        /// data.
        /// </summary>
        public static readonly DependencyProperty IsColorArrayProperty = DependencyProperty.Register("IsColorArray", typeof(bool), typeof(FormulaPickerBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ColorColumnsProperty = DependencyProperty.Register("ColorColumns", typeof(int?), typeof(FormulaPickerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ColorRowsProperty = DependencyProperty.Register("ColorRows", typeof(int?), typeof(FormulaPickerBase), new PropertyMetadata(null));

        /// <summary>
        /// Set in OnApplyTemplate. It stays null before the template is applied or when the
        /// template has no part with that name, and each use checks for null.
        /// </summary>
        private TextBox txtBlinkingFormula;

        public FormulaPickerBase()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Either button may be absent from the template; both share the same click handler.
            txtBlinkingFormula = GetTemplateChild("txtBlinkingFormula") as TextBox;

            Button btnEdit1 = GetTemplateChild("button1") as Button;
            Button btnEdit2 = GetTemplateChild("button2") as Button;

            if (btnEdit1 != null)
            {
                btnEdit1.Click += ButtonEdit_Click;
            }

            if (btnEdit2 != null)
            {
                btnEdit2.Click += ButtonEdit_Click;
            }

            if (txtBlinkingFormula != null)
            {
                // Shows the current formula, because an Expression assigned before the template
                // existed could not update the text box from the change callback.
                txtBlinkingFormula.Text = Expression?.Expression ?? "";
            }
        }

        public string EditPropertyName { get => (string)GetValue(EditPropertyNameProperty); set => SetValue(EditPropertyNameProperty, value); }
        public IEmbeddedJSProvider EmbeddedJSProvider { get => (IEmbeddedJSProvider)GetValue(EmbeddedJSProviderProperty); set => SetValue(EmbeddedJSProviderProperty, value); }
        public SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.ExpressionValue Expression { get => (SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.ExpressionValue)GetValue(ExpressionProperty); set => SetValue(ExpressionProperty, value); }
        public string ExtraJavascriptsExtensionsDirectory { get => (string)GetValue(ExtraJavascriptsExtensionsDirectoryProperty); set => SetValue(ExtraJavascriptsExtensionsDirectoryProperty, value); }
        public SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase NCalcEngine { get => (SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase)GetValue(NCalcEngineProperty); set => SetValue(NCalcEngineProperty, value); }
        public int? ColorColumns { get => (int?)GetValue(ColorColumnsProperty); set => SetValue(ColorColumnsProperty, value); }
        public int? ColorRows { get => (int?)GetValue(ColorRowsProperty); set => SetValue(ColorRowsProperty, value); }
        public SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer VariablesContainer { get => (SimHub.Plugins.OutputPlugins.GraphicalDash.Models.IVariablesContainer)GetValue(VariablesContainerProperty); set => SetValue(VariablesContainerProperty, value); }

        public bool IsColorArray { get => (bool)GetValue(IsColorArrayProperty); set => SetValue(IsColorArrayProperty, value); }

        private async void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no bound expression there is nothing to edit, so the click does nothing.
            if (this.Expression == null)
            {
                return;
            }
            BindingEditor f = new BindingEditor(this.NCalcEngine);
            f.VariablesContainer = this.VariablesContainer;
            f.ExtraJavascriptsExtensionsDirectory = this.ExtraJavascriptsExtensionsDirectory;
            f.EmbeddedJSProvider = this.EmbeddedJSProvider;

            DashboardBindingData data = new DashboardBindingData()
            {
                Formula = TaltaZa.JsonExtensions.JsonClone<SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.ExpressionValue>(this.Expression),
                Mode = (string.IsNullOrWhiteSpace(this.Expression.Expression) ? BindingMode.None : BindingMode.Formula),
                TargetPropertyName = this.EditPropertyName,
                TargetType = typeof(double),
                AllowColorArray = IsColorArray,
                ColorRows = ColorRows,
                ColorColumns = ColorColumns
            };

            // ForceJavascript is set on the clone explicitly when the source has it.
            if (Expression.ForceJavascript)
            {
                data.Formula.ForceJavascript = true;
            }
            f.DataContext = data;
            if (await f.ShowDialogWindowAsync(this, DialogOptions.None, null, null) == System.Windows.Forms.DialogResult.OK)
            {
                // Fields are copied into the existing Expression object rather than replacing it,
                // so anything holding that object sees the new formula.
                if ((f.DataContext as DashboardBindingData).Mode == BindingMode.Formula)
                {
                    this.Expression.Expression = (f.DataContext as DashboardBindingData).Formula.Expression;
                    this.Expression.PreExpression = (f.DataContext as DashboardBindingData).Formula.PreExpression;
                    this.Expression.Interpreter = (f.DataContext as DashboardBindingData).Formula.Interpreter;
                    this.Expression.JsExtensions = (f.DataContext as DashboardBindingData).Formula.JsExtensions;
                }
                else
                {
                    // Choosing any mode other than Formula clears the expression and
                    // pre-expression but keeps Interpreter and JsExtensions.
                    this.Expression.Expression = "";
                    this.Expression.PreExpression = "";
                }
                if (txtBlinkingFormula != null)
                {
                    // Needed because changing the same object does not raise the Expression
                    // property change callback.
                    txtBlinkingFormula.Text = this.Expression.Expression;
                }
            }
        }

        private static void expressionchanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value leaves the previous text in place.
            if (e.NewValue != null)
                if ((d as FormulaPickerBase).txtBlinkingFormula != null)
                {
                    (d as FormulaPickerBase).txtBlinkingFormula.Text = (e.NewValue as SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.ExpressionValue).Expression;
                }
        }
    }
}
