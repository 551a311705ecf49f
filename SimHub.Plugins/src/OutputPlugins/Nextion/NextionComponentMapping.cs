/*
 * Base data shared by the property mappings: the target property name, the expression giving its
 * value, a refresh delay, the last refresh time and a visibility expression.
 */
using System;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public abstract class NextionComponentMapping : ITemplateItem
    {
        public string PropertyName { get; set; }
        public ExpressionValue PropertyValue { get; set; }
        public double RefreshDelay { get; set; }
        public DateTime lastrefresh { get; set; }
        public ExpressionValue Visible { get; set; }
    }
}
