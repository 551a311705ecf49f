/*
 * Describes a USB screen whose optional model identifier only narrows detection:
 * GetScreenDetection passes CurrentModelIdentifier, which is 0 unless HasModelIdentifier is set,
 * to the branded request. Create builds one SyvatiaLCDSettings type for both touch modes. The
 * touch state and the pass-through count go to its constructor, and the inherited rotation options
 * are set on it. Setters notify only on an actual change.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Syvatia;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    /// Syvatia screen descriptor. It always reports LED pass-through and can always be detected
    /// automatically, even with no model identifier set.
    /// </summary>
    public class SyvatiaScreen : USBScreenDescriptorBase
    {
        /// <summary>
        /// This value survives HasModelIdentifier being cleared, so setting the flag again brings
        /// back the previous identifier.
        /// </summary>
        private int modelIdentifier;
        private bool hasModelIdentifier;

        [JsonIgnore] public override ScreenModel ScreenModel => ScreenModel.Syvatia;

        [JsonIgnore]
        public override bool HasLedsPassThrough => true;

        [JsonConverter(typeof(IntAsHexConverter))]
        public int ModelIdentifier
        {
            get => modelIdentifier;
            set
            {
                // CurrentModelIdentifier is derived from both ModelIdentifier and
                // HasModelIdentifier, so both setters also raise a change for it.
                if (modelIdentifier == value) return;

                modelIdentifier = value;
                NotifyPropertyChanged(nameof(CurrentModelIdentifier));
                NotifyPropertyChanged(nameof(ModelIdentifier));
            }
        }

        public bool HasModelIdentifier
        {
            get => hasModelIdentifier;
            set
            {
                if (hasModelIdentifier == value) return;

                hasModelIdentifier = value;
                NotifyPropertyChanged(nameof(CurrentModelIdentifier));
                NotifyPropertyChanged(nameof(HasModelIdentifier));
            }
        }

        public override bool CanBeDetectedAutomatically() => true;

        public override bool CanHaveMultipleInstances() => true;

        /// <summary>
        /// Example: with the flag set and identifier 0x2A this gives 0x2A; with the flag cleared it
        /// gives 0, whatever ModelIdentifier holds.
        /// </summary>
        private int CurrentModelIdentifier => HasModelIdentifier ? ModelIdentifier : 0;

        /// <summary>
        /// This adds the non-zero check that CurrentModelIdentifier lacks: with the flag set and
        /// identifier 0, the list is empty.
        /// </summary>
        public List<int> GetIdentifiers()
        {
            return HasModelIdentifier && ModelIdentifier != 0
                ? new List<int> { ModelIdentifier }
                : new List<int>();
        }

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // The first constructor argument is true here and false below, so a single settings
            // type carries the touch state. Unlike DalratraScreen, the pass-through count is
            // passed even when it is zero or less, and no RevisionIds or pixel ratio are set.
            if (!DisableTouch)
                return new BitmapDisplayDevice<SyvatiaLCDSettings>(new SyvatiaLCDSettings(true, screenLedsPassThrough)
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true
                });

            return new BitmapDisplayDevice<SyvatiaLCDSettings>(new SyvatiaLCDSettings(false, screenLedsPassThrough)
            {
                ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                IsFixedOrientation = LockRotation,
                ForceDefaults = true
            });
        }

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // standalone both clears the hub flag and is passed on itself.
            return ScreenUSBRequest.BrandedSyvatia(
                CurrentModelIdentifier,
                TiedWithUSBHub && !standalone,
                standalone);
        }
    }
}
