using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Opens the binding editor on a copy of the wrapped property's binding; on OK the copy becomes the
    /// property's binding (an empty formula leaves the property unbound).
    /// </summary>
    public class BindingEditorButton : Button
    {
        public BindingEditorButton()
        {
            Content = "Binding";
        }

        public PropertyItemWrapper PropertyItemWrapper { get; set; }

        protected override async void OnClick()
        {
            base.OnClick();
            var item = PropertyItemWrapper.Bindable;
            var current = item.GetBinding(PropertyItemWrapper.PropertyName);
            // The editor works on a copy, with the formula cloned through JSON, so Cancel leaves
            // the property's binding exactly as it was.
            var data = new DashboardBindingData
            {
                Mode = current.Mode,
                Formula = current.Formula == null ? new ExpressionValue() : TaltaZa.JsonExtensions.JsonClone<ExpressionValue>(current.Formula),
                TargetPropertyName = current.TargetPropertyName,
                TargetType = current.TargetType,
                AllowText = current.AllowText,
                AllowColorGradient = current.AllowColorGradient
            };
            var editor = new BindingEditor(item.Owner?.FormulaEngine) { DataContext = data };
            // When the wrapper has no owner, this button owns the dialog. Only OK stores the
            // edited copy.
            if (await editor.ShowDialogWindowAsync(PropertyItemWrapper.Owner ?? this, DialogOptions.None, null, null) == System.Windows.Forms.DialogResult.OK)
            {
                item.SetBinding(PropertyItemWrapper.PropertyName, data);
            }
        }
    }
}
