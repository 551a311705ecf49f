using Newtonsoft.Json;
using System;
using System.Linq;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Remembers one screen of a dashboard by its id.
    /// Setting a different screen notifies the owning DashboardScreenState of the change.
    /// </summary>
    public class DashboardScreenStateItem
    {
        private DashboardScreenState State;
        [JsonIgnore()]
        private Screen lastscreen;
        [JsonIgnore()]
        private object lastdashboard;

        [JsonProperty()]
        private Guid? ScreenId;

        private Screen FindScreen(Guid? id)
        {
            if (!id.HasValue)
            {
                return null;
            }
            // The cached screen is reused when its id still matches and it came from the same
            // dashboard, which avoids searching the dashboard's screens on every read.
            if (lastscreen?.ScreenId == id && ReferenceEquals(lastdashboard, State.Dashboard))
            {
                return lastscreen;
            }

            // Screens has to be read from the live Dashboard. State.Dashboard must already be set,
            // which GetState does, or this line throws.
            var foundScreen = State.Dashboard.Screens.FirstOrDefault(i =>
            {
                var screenId = i.ScreenId;
                if (id == null)
                {
                    return false;
                }
                return screenId == id;
            });
            this.lastscreen = foundScreen;
            this.lastdashboard = State.Dashboard;
            // If the stored id no longer matches any screen, the id is cleared. That raises a
            // change, so the cleared value gets saved.
            if (this.lastscreen == null)
            {
                SetScreen(null);
            }
            return this.lastscreen;
        }

        [JsonIgnore()]
        public Screen Screen
        {
            get
            {
                return FindScreen(this.ScreenId);
            }
            set
            {
                // SetScreen only notifies when the id really changes. The cache is updated either
                // way.
                SetScreen(value);
                this.lastscreen = value;
                this.lastdashboard = State?.Dashboard;
            }
        }

        private void SetScreen(Screen value)
        {
            // Comparing ids rather than instances keeps a re-assignment of an equal screen from
            // triggering a save.
            if (ScreenId != value?.ScreenId)
            {
                this.ScreenId = value?.ScreenId;
                State?.RaiseOnChange();
            }
        }

        public DashboardScreenStateItem(DashboardScreenState state)
        {
            this.State = state;
        }

    }
}
