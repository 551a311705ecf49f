/*
 * A playlist entry with a generated id and a dashboard selection; its dashboard accessor reads and
 * writes through that selection.
 */
using PropertyChanged;
using System;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    [AddINotifyPropertyChangedInterface]
    public class PlaylistItem
    {
        /// <summary>
        /// Each instance gets a new id. On load, the JSON-writable private setter lets a saved id
        /// replace it.
        /// </summary>
        private Guid _Id = Guid.NewGuid();
        [Newtonsoft.Json.JsonProperty]
        public Guid Id { get => _Id; private set { if (_Id == value) return; _Id = value; } }

        /// <summary>
        /// Not serialized itself; the dashboard is kept through DashboardSelection, and assigning
        /// an equal value is skipped.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public GraphicalDashItem DashboardEx { get => DashboardSelection.DashboardEx; set { if (Equals(DashboardEx, value)) return; DashboardSelection.DashboardEx = value; } }

        public DashboardSelection DashboardSelection { get; } = new DashboardSelection();
    }
}
