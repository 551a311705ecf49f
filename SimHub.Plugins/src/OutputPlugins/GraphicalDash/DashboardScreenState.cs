using Newtonsoft.Json;
using TaltaZa;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Represents the state of a dashboard screen.
    /// Contains the last screen state for various modes (Idle, Ingame, Pit, Selected, Indeterminate).
    /// Provides methods and properties to set, get, and notify changes for the screen state.
    /// </summary>
    public class DashboardScreenState
    {
        /// <summary>
        /// All five items point back to this state, so a change in any of them raises OnChange on
        /// this state.
        /// </summary>
        public DashboardScreenState()
        {
            this.LastIdleScreen = new DashboardScreenStateItem(this);
            this.LastIngameScreen = new DashboardScreenStateItem(this);
            this.LastPitScreen = new DashboardScreenStateItem(this);
            this.LastSelectedScreen = new DashboardScreenStateItem(this);
            this.LastIndeterminateScreen = new DashboardScreenStateItem(this);
        }

        /// <summary>
        /// Subscribers, including the store's delayed save, are told of any screen or mode change.
        /// </summary>
        internal void RaiseOnChange()
        {
            OnChange?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnChange;

        /// <summary>
        /// LastMode is not serialized, so it starts at the enum default after loading. It still
        /// raises OnChange, which triggers a save of the other data.
        /// </summary>
        [JsonIgnore()]
        public DashboardMode LastMode { get; private set; }

        public void SetLastMode(DashboardMode mode)
        {
            // The event fires only on a real mode change, which avoids redundant saves.
            if (this.LastMode != mode)
            {
                this.LastMode = mode;
                RaiseOnChange();
            }
        }

        [JsonIgnore()]
        public Dashboard Dashboard { get; set; }

        /// <summary>
        /// These items are get-only and created in the constructor. Json.NET fills their contents
        /// in place on load rather than replacing them.
        /// </summary>
        public DashboardScreenStateItem LastIdleScreen { get; }

        public DashboardScreenStateItem LastIndeterminateScreen { get; }
        public DashboardScreenStateItem LastIngameScreen { get; }

        public DashboardScreenStateItem LastPitScreen { get; }
        public DashboardScreenStateItem LastSelectedScreen { get; }

    }
}
