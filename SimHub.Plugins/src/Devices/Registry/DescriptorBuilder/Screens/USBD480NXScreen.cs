/*
 * Describes the USBD480NX screen: it passes LEDs through, reports whether it can be detected
 * automatically, and builds one of four bitmap display settings types. The choice depends on
 * whether LEDs are passed through and whether touch is disabled. The model identifier takes effect
 * only while HasModelIdentifier is on. It reaches detection requests through
 * CurrentModelIdentifier and the revision list handed to each settings object through
 * GetIdentifiers. The two ShouldSerialize methods keep the identifier pair out of the saved JSON
 * unless it is usable.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    public class USBD480NXScreen : USBScreenDescriptorBase
    {
        public override bool CanHaveMultipleInstances()
        {
            return true;
        }

        private int modelIdentifier;
        /// <summary>
        /// Serialized through IntAsHexConverter when ShouldSerializeModelIdentifier allows it.
        /// Changing it also notifies CurrentModelIdentifier, which is derived from it.
        /// </summary>
        [JsonConverter(typeof(IntAsHexConverter))]
        public int ModelIdentifier
        {
            get => modelIdentifier;
            set
            {
                if (modelIdentifier == value) return;
                modelIdentifier = value;
                NotifyPropertyChanged(nameof(CurrentModelIdentifier));
                NotifyPropertyChanged(nameof(ModelIdentifier));
            }
        }

        /// <summary>
        /// Json.NET calls this by naming convention to decide whether to write ModelIdentifier. The
        /// value is written only when the flag is on and the identifier is nonzero, so a flag set
        /// with identifier 0 is not saved and reloads as false.
        /// </summary>
        public bool ShouldSerializeModelIdentifier()
        {
            return HasModelIdentifier && ModelIdentifier != 0;
        }

        /// <summary>
        /// Uses the same test as above, so the flag and the identifier are always written or
        /// skipped together.
        /// </summary>
        public bool ShouldSerializeHasModelIdentifier()
        {
            return HasModelIdentifier && ModelIdentifier != 0;
        }

        private bool hasModelIdentifier;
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

        /// <summary>
        /// Returns 0 when the flag is off; for example, flag off with ModelIdentifier 26 still
        /// gives 0, and GetScreenDetection sends that value.
        /// </summary>
        private int CurrentModelIdentifier
        {
            get
            {
                if (!HasModelIdentifier) return 0;
                return ModelIdentifier;
            }
        }

        /// <summary>
        /// Unlike the Dalratra version, a zero identifier is still returned here when the flag is on,
        /// giving a one-element list holding 0.
        /// </summary>
        public List<int> GetIdentifiers()
        {
            if (HasModelIdentifier) return new List<int> { ModelIdentifier };
            return new List<int>();
        }


        /// <summary>
        /// Stricter than GetIdentifiers: a set flag with identifier 0 gives a revision list holding
        /// 0 but no automatic detection.
        /// </summary>
        public override bool CanBeDetectedAutomatically()
        {
            return HasModelIdentifier && ModelIdentifier != 0;
        }

        [JsonIgnore]
        public override bool HasLedsPassThrough => true;

        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.USBD480NX;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // A positive count selects the frozen-LEDs settings built with that count, for example
            // FrozenLEDsUSBD480NXSettings(4) when touch is on. Zero or a negative count uses the
            // plain settings.
            if (screenLedsPassThrough > 0)
            {
                if (!DisableTouch)
                {
                    return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.FrozenLEDsUSBD480NXSettings>(
                    new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.FrozenLEDsUSBD480NXSettings(screenLedsPassThrough)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
                }
                return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.FrozenLEDsUSBD480NXSettingsNoTouch>(
                    new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.FrozenLEDsUSBD480NXSettingsNoTouch(screenLedsPassThrough)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
            }
            // Without passed-through LEDs the touch flag alone decides the settings object. Each
            // branch builds a new identifier list and forces defaults.
            if (!DisableTouch)
            {
                return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480NXSettings>(
                    new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480NXSettings()
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
            }
            return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480NXSettings>(
                new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480NXSettingsNoTouch()
                {
                    RevisionIds = GetIdentifiers(),
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true
                });
        }

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // The hub tie is passed only for non-standalone detection, so a standalone request
            // never asks for it.
            return ScreenUSBRequest.BrandedUSBD480NX(CurrentModelIdentifier, !standalone && TiedWithUSBHub, standalone);
        }
    }
}
