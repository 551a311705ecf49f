/*
 * Keeps one DashboardScreenState per id and writes the whole store to FileName shortly after any
 * state changes. GetState returns or creates the state, rebinds it to the given Dashboard and
 * subscribes Res_OnChange. Each change then restarts a one-shot 100 ms timer, so a burst of
 * changes ends in a single write.
 */
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Threading;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Represents a store for managing dashboard screen states.
    /// The state of dashboard, where to open it, is defined in the main dashboard cached element DashboardScreenState.
    /// </summary>
    public class DashboardScreenStateStore
    {
        private Timer _saveTimer;
        private const int SaveDelayMs = 100;
        [JsonIgnore()]
        public string FileName { get; set; }
        public DashboardScreenState GetState(string id, Dashboard d)
        {
            lock (States)
            {
                var state = States.GetOrAdd(id, () => new DashboardScreenState());
                state.Dashboard = d;
                // Removing the handler before adding it keeps repeated GetState calls for the same
                // id from subscribing it twice.
                state.OnChange -= Res_OnChange;
                state.OnChange += Res_OnChange;
                return state;
            }
        }

        private void Res_OnChange(object sender, EventArgs e)
        {
            if (FileName == null) { return; }
            lock (_saveLock)
            {
                _saveTimer?.Dispose();
                _saveTimer = new Timer(_ =>
                {
                    try
                    {
                        // Locking on the interned string makes every store in the process that
                        // uses the same file name share one lock object, so their writes do not
                        // overlap.
                        lock (string.Intern("store" + this.FileName))
                        {
                            this.ToJsonFile(FileName);
                        }
                    }
                    catch
                    {
                    }
                }, null, SaveDelayMs, Timeout.Infinite);
            }
        }

        [JsonProperty]
        private Dictionary<string, DashboardScreenState> States { get; } = new Dictionary<string, DashboardScreenState>();
        private readonly object _saveLock = new object();

    }
}
