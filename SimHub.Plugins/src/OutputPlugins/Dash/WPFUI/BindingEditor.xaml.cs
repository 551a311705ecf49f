using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Edits the formula of a binding (its DataContext, a DashboardBindingData). On OK, a formula text makes the
    /// binding a formula binding; an empty one leaves the property unbound.
    /// </summary>
    public partial class BindingEditor : SHDialogContentBase
    {
        public BindingEditor(NCalcEngineBase engine)
        {
            NCalcEngine = engine;
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Binding editor";
        }

        public NCalcEngineBase NCalcEngine { get; }

        public IVariablesContainer VariablesContainer { get; set; }

        public string ExtraJavascriptsExtensionsDirectory { get; set; }

        public IEmbeddedJSProvider EmbeddedJSProvider { get; set; }

        public override bool Ok()
        {
            if (DataContext is DashboardBindingData data)
                data.Mode = string.IsNullOrWhiteSpace(data.Formula?.Expression) ? BindingMode.None : BindingMode.Formula;
            return base.Ok();
        }
    }
}
