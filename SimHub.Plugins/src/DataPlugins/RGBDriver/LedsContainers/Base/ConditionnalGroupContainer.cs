/*
 * Abstract base for groups whose content is enabled by a condition, adding a saved option to clear
 * the background while the group is active and an unsaved CanForceActive flag. Each setter returns
 * early when the value is unchanged and otherwise calls OnProfileUpdated with the property name.
 * RequireBackgroundClear returns the saved option.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base {
    public abstract class ConditionnalGroupContainer : GroupContainerBase, IContainerGroup, IDropTarget, IConditionalGroup {

        private bool _clearBackgroundWhenActive = false;

        /// <summary>
        /// With DefaultValueHandling.Ignore and DefaultValue(false), a false value is left out of
        /// the JSON, and a missing value reads back as false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(false)]
        public bool ClearBackgroundWhenActive {
            get => _clearBackgroundWhenActive;
            set {
                if(_clearBackgroundWhenActive == value) {
                    return;
                }
                _clearBackgroundWhenActive = value;
                OnProfileUpdated(nameof(ClearBackgroundWhenActive));
            }
        }

        public override bool RequireBackgroundClear() {
            return ClearBackgroundWhenActive;
        }

        private bool _canForceActive = true;

        /// <summary>
        /// Checkbox editor bound to ClearBackgroundWhenActive.
        /// </summary>
        public override System.Windows.Controls.Control SecondaryGroupEditor { get => LedBoolEditor.For<ConditionnalGroupContainer>("Clear background when active", this, x => x.ClearBackgroundWhenActive); }

        /// <summary>
        /// JsonIgnore keeps this out of saved profiles, so each new instance starts from the
        /// field's initial true.
        /// </summary>
        [JsonIgnore]
        public override bool CanForceActive {
            get => _canForceActive;
            set {
                if(_canForceActive == value) {
                    return;
                }
                _canForceActive = value;
                OnProfileUpdated(nameof(CanForceActive));
            }
        }
    }
}
