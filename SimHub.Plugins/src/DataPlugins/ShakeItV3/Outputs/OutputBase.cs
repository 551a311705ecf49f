/*
 * Common base for every effect output. It holds the settings that audio and vibration outputs
 * share and raises PropertyChanged for editor bindings. When routing or export settings change, it
 * tells the owning profile to rebuild the output channels or the exported properties. The profile
 * is reached through Container, which is set internally; until it is set, those notifications do
 * nothing. Subclasses provide the editor and title controls and may override IsAudio and
 * SetDefaults.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs
{
    [Loc.Translate]
    public abstract class OutputBase : EditableBase, INotifyPropertyChanged
    {
        private EffectsContainerBase container;
        private OutputMode outputMode;
        private bool assignToChannelGroup;
        private string channelGroupName = "";
        private string propertyName;
        private bool exportProperty;
        private bool disableOutput;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter below returns early when the value is unchanged, so this runs only on real
        /// changes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The runtime class name, for example "ToneOutput". It is not marked JsonIgnore, so it is
        /// written out with the settings.
        /// </summary>
        public string OutputType
        {
            get
            {
                return GetType().Name.ToString();
            }
        }
        /// <summary>
        /// Runtime mode that is never saved. Subclasses that do not override IsAudio depend on it
        /// being set.
        /// </summary>
        [JsonIgnore]
        public OutputMode OutputMode
        {
            get { return outputMode; }
            set
            {
                if (outputMode == value) return;
                outputMode = value;
                OnPropertyChanged(nameof(IsAudio));
                OnPropertyChanged(nameof(OutputMode));
            }
        }

        [JsonIgnore]
        public virtual bool IsAudio
        {
            get
            {
                // True only for OutputMode.Shakers. VibrationOutput overrides this to always
                // return false.
                return OutputMode == OutputMode.Shakers;
            }
        }

        /// <summary>
        /// Populate together with DefaultValue fills in false when the key is missing from the
        /// stored JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool AssignToChannelGroup
        {
            get { return assignToChannelGroup; }
            set
            {
                if (assignToChannelGroup == value) return;
                assignToChannelGroup = value;
                // Asks the profile to refresh its output channels before the change notification
                // is raised.
                OnAssignToChannelGroupChanged();
                OnPropertyChanged(nameof(AssignToChannelGroup));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue("")]
        public string ChannelGroupName
        {
            get { return channelGroupName; }
            set
            {
                // The comparison is ordinal, so a change of case alone counts as a new name and
                // triggers a refresh.
                if (string.Equals(channelGroupName, value, StringComparison.Ordinal)) return;
                channelGroupName = value;
                OnChannelGroupNameChanged();
                OnPropertyChanged(nameof(ChannelGroupName));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string PropertyName
        {
            get { return propertyName; }
            set
            {
                if (string.Equals(propertyName, value, StringComparison.Ordinal)) return;
                propertyName = value;
                // Renaming the property or toggling export changes the profile's exported property
                // structure, so both setters notify the profile.
                NotifyExportStateChanged();
                OnPropertyChanged(nameof(PropertyName));
            }
        }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool ExportProperty
        {
            get { return exportProperty; }
            set
            {
                if (exportProperty == value) return;
                exportProperty = value;
                NotifyExportStateChanged();
                OnPropertyChanged(nameof(ExportProperty));
            }
        }
        public void NotifyExportStateChanged()
        {
            // Because of the null-conditional chain, no profile is notified while Container or its
            // ParentProfile is unset.
            Container?.ParentProfile?.OnExportPropertyStructureChanged();
        }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool DisableOutput
        {
            get { return disableOutput; }
            set
            {
                if (disableOutput == value) return;
                disableOutput = value;
                OnDisableOutputChanged();
                OnPropertyChanged(nameof(DisableOutput));
            }
        }

        public void OnDisableOutputChanged()
        {
            Container?.ParentProfile?.RefreshOutputChannels();
        }

        [JsonIgnore]
        public EffectsContainerBase Container
        {
            get { return container; }
            // The setter is internal, so only this assembly can attach the output to a container.
            internal set
            {
                if (Equals(container, value)) return;
                container = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        /// <summary>
        /// Not saved. It is filled from outside with the existing group names for the editor.
        /// </summary>
        private ObservableCollection<string> groups;
        /// <summary>
        /// List of groups that will be populated with the existing groups
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<string> Groups
        {
            get { return groups; }
            set
            {
                if (Equals(groups, value)) return;
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        protected abstract UserControl GetTitleControl();

        [JsonIgnore()]
        public UserControl TitleControl
        {
            // Calls GetTitleControl on every read, so subclasses that build a control return a new
            // instance each time.
            get { return GetTitleControl(); }
        }

        public string GetEffectiveChannelGroupName()
        {
            // Returns an empty string when group assignment is off or the name is blank. Otherwise
            // it returns the trimmed name; for example, "  Seat " becomes "Seat".
            if (!AssignToChannelGroup || string.IsNullOrWhiteSpace(ChannelGroupName)) return "";
            return ChannelGroupName.Trim();
        }

        public void OnAssignToChannelGroupChanged()
        {
            Container?.ParentProfile?.RefreshOutputChannels();
        }

        public void OnChannelGroupNameChanged()
        {
            Container?.ParentProfile?.RefreshOutputChannels();
        }

        /// <summary>
        /// Does nothing by default. Subclasses can override it to apply settings for a given mode.
        /// </summary>
        public virtual void SetDefaults(OutputMode mode)
        {
        }
    }
}
