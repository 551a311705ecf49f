using PropertyChanged;
using System;
using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What the user set for one dashboard in the dashboards list (kept in the plugin's settings by
    /// dashboard code).
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GraphicalDashPluginParameters
    {
        public bool Favourite { get; set; }

        public string Category { get; set; }

        public bool SendToUSBD480 { get; set; }

        public bool SendToUSBD480Idle { get; set; }

        public RenderMode RenderMode { get; set; }

        public bool LastTransparency { get; set; }

        public bool OverrideControls { get; set; }

        /// <summary>
        /// Get-only, so this object is never replaced and the forwarded event handlers stay
        /// attached.
        /// </summary>
        public IntegralActionBindingParameters ActionBindingParameters { get; } = new IntegralActionBindingParameters();

        /// <summary>
        /// Handlers are attached to ActionBindingParameters, not to this object.
        /// </summary>
        public event EventHandler<DashActions> ActionTriggered
        {
            add { ActionBindingParameters.ActionTriggered += value; }
            remove { ActionBindingParameters.ActionTriggered -= value; }
        }

        public RenderMode GetRenderMode() => RenderMode;

        public IEnumerable<DynamicButtonAction> GetDynamicActions() => ActionBindingParameters.GetDynamicActions();
    }
}
