/*
 * Data types for Nextion templates: pages with their components, mapping kinds that keep
 * per-mapping state between refreshes (last string, last visibility, plot delay and refresh time),
 * and a group of mappings tied to one HMI component and page with visibility and forced-refresh
 * expressions. The group is a list and a template item at once, so it can be enumerated directly.
 */
using NextionCommon.HMI;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class Page
    {
        /// <summary>
        /// Components starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public Page()
        {
            Components = new List<Component>();
        }

        public string Name { get; set; }
        public int Id { get; set; }
        public List<Component> Components { get; set; }
    }

    public class StringMapping : NextionComponentMapping
    {
        public string LastValue { get; set; }
    }

    public class WaveFormMapping: NextionComponentMapping
    {
        public int PlotDelay { get; set; }
        public long LastRefresh { get; set; }
    }

    public class VisibilityMapping : NextionComponentMapping
    {
        /// <summary>
        /// Nullable, so a state other than true and false can be kept.
        /// </summary>
        public bool? LastValue { get; set; }
    }

    public class NextionMappingGroup : List<NextionComponentMapping>, ITemplateItem
    {
        /// <summary>
        /// Component, Page and Global can be set only inside this assembly.
        /// </summary>
        public HMIComponent Component { get; internal set; }
        public ExpressionValue ForceRefresh { get; set; }
        public HMIPage Page { get; internal set; }
        public ExpressionValue Visible { get; set; }
        public bool Global { get; internal set; }
    }

    public class NextionTemplateParser
    {
    }
}
