/*
 * Base for chart tools: each subclass implements Update, which the window calls on every timer
 * tick. The naming constructor sets the title and a fresh GUID ContentId, and TypeName writes the
 * runtime class name into JSON, e.g. "SimplePlotViewModel".
 */
using System;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.ChartingWindow {
    [JsonConverter(typeof(AbstractConverter<ToolViewModel>))]
    public abstract class ToolViewModel : PaneViewModel, IAbstractSerialize {
        public abstract void Update(IFormulaEngine engine);

        public ToolViewModel(string name) {
            Title = name;
            ContentId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Don't use!!!!
        /// </summary>
        public ToolViewModel() { }

        [JsonProperty]
        public string TypeName => GetType().Name;

        /// <summary>
        /// Is the tool dynamically added by the user?
        /// </summary>
        public virtual bool IsDynamic => false;

        public void Show() {
            IsVisible = true;
            IsActive = true;
        }
    }
}
