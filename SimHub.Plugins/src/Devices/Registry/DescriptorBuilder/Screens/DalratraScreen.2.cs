/*
 * Describes a USB screen that passes LEDs through and builds the matching bitmap display device
 * for it. Create picks one of four settings types from two questions: whether any LEDs are passed
 * through and whether touch is disabled. Each settings object gets the identifier list, rotation
 * and lock state. The model identifier only counts while HasModelIdentifier is on, so
 * CurrentModelIdentifier, GetIdentifiers and CanBeDetectedAutomatically all treat a cleared flag
 * as no identifier. Both setters raise a change for CurrentModelIdentifier because its value
 * depends on them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    /// Descriptor for a Dalratra screen, which can pass LEDs through and can be found automatically
    /// once a nonzero model identifier is enabled.
    /// </summary>
    public class DalratraScreen : USBScreenDescriptorBase
    {

        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Dalratra;

        [JsonIgnore]
        public override bool HasLedsPassThrough => true;

        private int modelIdentifier;
        /// <summary>
        /// Serialized through IntAsHexConverter. The stored value is kept even while
        /// HasModelIdentifier is off, so turning the flag back on restores it.
        /// </summary>
        [JsonConverter(typeof(IntAsHexConverter))]
        public int ModelIdentifier
        {
            get => modelIdentifier;
            set
            {
                if (modelIdentifier == value) return;
                modelIdentifier = value;
                // CurrentModelIdentifier is derived from this value, so its listeners are told
                // too. The equality check above keeps repeated sets of the same value from raising
                // either event.
                NotifyPropertyChanged(nameof(CurrentModelIdentifier));
                NotifyPropertyChanged(nameof(ModelIdentifier));           
            }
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


        public override bool CanHaveMultipleInstances()
        {
            return true;
        }

        public override bool CanBeDetectedAutomatically()
        {
            // Automatic detection needs both the flag and a nonzero value; for example, flag on
            // with identifier 0 gives false.
            return HasModelIdentifier && ModelIdentifier != 0;
        }

        /// <summary>
        /// Zero stands for no identifier: with the flag off this returns 0 even if ModelIdentifier
        /// holds, say, 5, and that 0 is what GetScreenDetection passes on.
        /// </summary>
        private int CurrentModelIdentifier
        {
            get
            {
            if (!HasModelIdentifier)  return 0;
            return ModelIdentifier;
            }
        }
        
        public List<int> GetIdentifiers()
        {
            // A set flag with identifier 0 yields an empty list rather than a list holding 0. A
            // new list is built on each call, so each settings object made in Create gets its own.
            if (HasModelIdentifier && ModelIdentifier != 0) return new List<int> { ModelIdentifier };
            return new List<int>();
        }

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // Any positive count selects the frozen-LEDs settings, which receive that count; zero
            // or a negative value falls through to the plain settings. For example, Create(8) with
            // touch enabled builds FrozenLEDsDALRATRASettings(8).
            if (screenLedsPassThrough > 0)
            {
                if (!DisableTouch)
                {
                    // The rotation is cast into the GraphicalDash enum, which carries the numeric
                    // value across, so both enums must keep the same numbering.
                    return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.FrozenLEDsDALRATRASettings>(
                    new OutputPlugins.GraphicalDash.FrozenLEDsDALRATRASettings(screenLedsPassThrough)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
                }
                return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.FrozenLEDsDALRATRASettingsNoTouch>(
                    new OutputPlugins.GraphicalDash.FrozenLEDsDALRATRASettingsNoTouch(screenLedsPassThrough)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
            }
            if (!DisableTouch)
            {
                return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(
                    new OutputPlugins.GraphicalDash.DALRATRASettings(null)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true
                    });
            }
            return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(
                new OutputPlugins.GraphicalDash.NoTouchDALRATRASettings()
                {
                    RevisionIds = GetIdentifiers(),
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true
                });
        }
        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // The hub tie is requested only outside standalone detection: with standalone true the
            // second argument is false whatever TiedWithUSBHub holds.
            return ScreenUSBRequest.BrandedDalratra(CurrentModelIdentifier, !standalone && TiedWithUSBHub, standalone);
        }
    }


}
