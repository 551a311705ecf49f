/*
 * Ties one controller description to its persisted ControllerMapping, its live ControllerState and
 * the RemapperWorker that drives it. IsEnabled and MatchControllerOnPIDVID are saved. Detected,
 * IsUniquePIDVID, the state and the worker are runtime-only. Changing PID/VID matching asks the
 * worker to rebuild its controller list on a thread-pool task.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Styles;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class ControllerSourceMapping : IDisposable, INotifyPropertyChanged
    {
        public ControllerDescription ControllerDescription { get; set; }

        public void OnControllerDescriptionChanged()
        {
            // Attaches a handler to the description's property changes, and that handler does
            // nothing.
            if (ControllerDescription != null)
            {
                ControllerDescription.PropertyChanged += ControllerDescription_PropertyChanged;
            }
        }

        private void ControllerDescription_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public void Dispose()
        {
        }

        internal void UpdateUI()
        {
            // Forwards to the mapping, which refreshes its axis and axis combination rows.
            ControllerMapping.UpdateUI();
        }

        private bool isEnabled = true;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;
            }
        }


        /// <summary>
        /// Runtime-only and set inside this assembly, so every load starts with false.
        /// </summary>
        [JsonIgnore]
        public bool Detected { get; internal set; } = false;

        [JsonIgnore]
        public bool IsUniquePIDVID { get; internal set; } = false;

        private bool matchControllerOnPIDVID = false;

        public bool MatchControllerOnPIDVID
        {
            get => matchControllerOnPIDVID;
            set
            {
                if (matchControllerOnPIDVID == value)
                    return;

                matchControllerOnPIDVID = value;

                OnMatchControllerOnPIDVIDChanged();
            }
        }

        private void OnMatchControllerOnPIDVIDChanged()
        {
            // Does nothing when no worker is attached, and the caller does not wait for the
            // refresh.
            Task.Run(() => RemapperWorker?.UpdateControllerList());
        }

        /// <summary>
        /// Live input state is excluded from JSON, while ControllerMapping is saved with the
        /// source.
        /// </summary>
        [JsonIgnore] public ControllerState ControllerState { get; } = new ControllerState();
        public ControllerMapping ControllerMapping { get; } = new ControllerMapping();

        [JsonIgnore] public RemapperWorker RemapperWorker { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
