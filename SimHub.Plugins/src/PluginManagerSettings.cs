/*
 * Serializable plugin manager settings: observable lists that map events and inputs to actions,
 * plus per-event message settings keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SimHub.Plugins
{
    [Serializable]
    public class PluginManagerSettings
    {
        public System.Collections.ObjectModel.ObservableCollection<Mapping> EventActionMapping { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<InputMapping> InputActionMapping { get; set; }

        /// <summary>
        /// Both mapping collections start empty, so a new settings object never holds null lists.
        /// </summary>
        public PluginManagerSettings()
        {
            InputActionMapping = new ObservableCollection<InputMapping>();
            EventActionMapping = new ObservableCollection<Mapping>();

        }

        public Dictionary<string, EventMessageSettings> EventMessageSettings = new Dictionary<string, EventMessageSettings>();
   
    }
}
