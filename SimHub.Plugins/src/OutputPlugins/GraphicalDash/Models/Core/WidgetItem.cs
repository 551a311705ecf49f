using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A dashboard file (FileName, beside the dashboard) placed inside another dashboard as one item.
    /// </summary>
    public class WidgetItem : ContainerItemBase, IVariablesContainer
    {
        [Browsable(false)]
        public override string ComponentTypeName => "Widget";

        [NoBinding]
        public string FileName { get; set; }

        /// <summary>
        /// The item keeps the size of the widget's own dashboard.
        /// </summary>
        [NoBinding]
        public bool AutoSize { get; set; }

        /// <summary>
        /// Tells apart two copies of the same widget in one dashboard.
        /// </summary>
        [Browsable(false), NoBinding]
        public string UniqueId { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The variables this widget defines, edited by the widget variables editor.
        /// </summary>
        [NoBinding]
        [Editor(typeof(SimHub.Plugins.OutputPlugins.EditorControls.WidgetVariablesEditor), typeof(SimHub.Plugins.OutputPlugins.EditorControls.WidgetVariablesEditor))]
        public VariablesContainer Variables { get; set; } = new VariablesContainer();

        [JsonIgnore, Browsable(false), WebIgnore]
        public override System.Windows.FrameworkElement ExtraEditControl => new UI.Extra.WidgetExtraEditControl { WidgetItem = this };

        public void RenewUniqueId()
        {
            UniqueId = Guid.NewGuid().ToString("N");
        }
    }
}
