/*
 * Describes a USB screen whose detection and device creation depend on an optional model
 * identifier. HasModelIdentifier and ModelIdentifier feed CurrentModelIdentifier for
 * GetScreenDetection, and they feed GetIdentifiers for the RevisionIds of each settings object
 * that Create builds. Create combines the inherited touch, rotation and lock options with
 * RenderPixelRatio. From these it builds one of four BitmapDisplayDevice settings types, chosen by
 * whether LED pass-through is requested and whether touch is disabled. Each setter raises change
 * notification only when the value actually changes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    /// Dalratra screen. Unlike Syvatia, automatic detection requires an enabled, non-zero model
    /// identifier.
    /// </summary>
    public class DalratraScreen : USBScreenDescriptorBase
    {
        /// <summary>
        /// This value is kept even when HasModelIdentifier is false and only takes effect while
        /// that flag is set, so setting the flag again restores the earlier identifier.
        /// </summary>
        private int modelIdentifier;
        private bool hasModelIdentifier;

        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Dalratra;

        [JsonIgnore]
        public override bool HasLedsPassThrough => true;

        [JsonConverter(typeof(IntAsHexConverter))]
        public int ModelIdentifier
        {
            get => modelIdentifier;
            set
            {
                if (modelIdentifier == value) return;

                modelIdentifier = value;
                // CurrentModelIdentifier depends on this value, so it is raised as well.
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

        public override bool CanHaveMultipleInstances() => true;

        /// <summary>
        /// The backing field, declared below, defaults this to 1; Create copies it into all four
        /// settings variants.
        /// </summary>
        public double RenderPixelRatio
        {
            get => renderPixelRatio;
            set
            {
                if (renderPixelRatio == value) return;

                renderPixelRatio = value;
                NotifyPropertyChanged(nameof(RenderPixelRatio));
            }
        }

        private double renderPixelRatio = 1;

        /// <summary>
        /// This is true exactly when GetIdentifiers returns a non-empty list, because both test the
        /// same two conditions.
        /// </summary>
        public override bool CanBeDetectedAutomatically() => HasModelIdentifier && ModelIdentifier != 0;

        /// <summary>
        /// Zero stands for no identifier: with HasModelIdentifier false this is 0 even if
        /// ModelIdentifier holds, say, 0x2A.
        /// </summary>
        private int CurrentModelIdentifier => HasModelIdentifier ? ModelIdentifier : 0;

        /// <summary>
        /// A fresh list is built on each call, so each settings object gets its own RevisionIds.
        /// Example: with the flag set and identifier 0x2A the result is [0x2A]; with the flag
        /// cleared, or identifier 0, it is empty.
        /// </summary>
        public List<int> GetIdentifiers()
        {
            return HasModelIdentifier && ModelIdentifier != 0 ? new List<int> { ModelIdentifier } : new List<int>();
        }

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // Example: a pass-through count of 8 with touch enabled builds
            // FrozenLEDsDALRATRASettings(8), while a count of 0 skips this block entirely.
            if (screenLedsPassThrough > 0)
            {
                if (!DisableTouch)
                    return new BitmapDisplayDevice<FrozenLEDsDALRATRASettings>(new FrozenLEDsDALRATRASettings(screenLedsPassThrough)
                    {
                        RevisionIds = GetIdentifiers(),
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientation = LockRotation,
                        ForceDefaults = true,
                        RenderPixelRatio = RenderPixelRatio
                    });

                // Touch is disabled on this path, so the no-touch frozen-LED variant receives the
                // same count and options.
                return new BitmapDisplayDevice<FrozenLEDsDALRATRASettingsNoTouch>(new FrozenLEDsDALRATRASettingsNoTouch(screenLedsPassThrough)
                {
                    RevisionIds = GetIdentifiers(),
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true,
                    RenderPixelRatio = RenderPixelRatio
                });
            }

            // A count of zero or less uses the plain DALRATRA settings with no pass-through.
            if (!DisableTouch)
                return new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)
                {
                    RevisionIds = GetIdentifiers(),
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true,
                    RenderPixelRatio = RenderPixelRatio
                });

            // The no-touch settings are held as BitmapDisplayDevice<DALRATRASettings>, so
            // NoTouchDALRATRASettings has to stay assignable to DALRATRASettings.
            return new BitmapDisplayDevice<DALRATRASettings>(new NoTouchDALRATRASettings
            {
                RevisionIds = GetIdentifiers(),
                ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                IsFixedOrientation = LockRotation,
                ForceDefaults = true,
                RenderPixelRatio = RenderPixelRatio
            });
        }

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // The hub flag is forwarded only for non-standalone detection: with TiedWithUSBHub
            // true and standalone true, the request gets false.
            return ScreenUSBRequest.BrandedDalratra(
                CurrentModelIdentifier,
                TiedWithUSBHub && !standalone,
                standalone);
        }
    }
}
