/*
 * Holds the motion compensation filter settings for one source: a fixed set of per-axis filter
 * items, a few switches, and availability flags that change at runtime. When device geometry
 * changes, UpdateVisibilties shows only the items whose input axis the primary or secondary target
 * reports, and passes the platform sensor flag to every item. UpdateUIData does the same for the
 * physical sensor flag. An instance built with flip set is one of a pair reached through the
 * shared global settings, so turning it on or off switches its partner the opposite way. Filters
 * and FiltersList give every item in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    [AddINotifyPropertyChangedInterface]
    public class MotionCompensationFilterSettings : INotifyPropertyChanged
    {
        public class FilterItemDescriptor
        {
            public Func<MotionCompensationFilterSettings, FilterItem> Accessor { get; }
        }

        /// <summary>
        /// Shared object through which OnIsActiveChanged reaches both instances of the
        /// OpenVR/OpenXR pair.
        /// </summary>
        private GlobalMotionCompensationFilterSettings _globalSettings;
        /// <summary>
        /// Only when true does a change to IsActive affect the paired instances.
        /// </summary>
        private readonly bool flip;

        public MotionCompensationFilterSettings(GlobalMotionCompensationFilterSettings globalSettings,
            bool flip)
        {
            _globalSettings = globalSettings;
            this.flip = flip;
        }
        private bool use_hardware_reported_values = true;
        public bool UseHardwareReportedValues {
            get => use_hardware_reported_values;
            set
            {
                // Returning early on an unchanged value avoids a redundant notification, as in the
                // other hand-written setters.
                if (use_hardware_reported_values == value) return;
                use_hardware_reported_values = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseHardwareReportedValues)));
            }
        }
        private bool is_active;
        public bool IsActive
        {
            get => is_active;
            set
            {
                // The equality check also ends the mutual updates: when the partner sets this
                // instance to the value it already holds, nothing more happens.
                if(is_active== value) return;
                is_active = value;
                // Runs before the notification, so listeners see the partner already switched.
                OnIsActiveChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
            }
        }

        /// <summary>
        /// Left out of JSON output and filled in again by UpdateUIData.
        /// </summary>
        [JsonIgnore]
        public bool PhyiscalSensorAvailable { get; private set; }

        public bool PlatformSensorAvailable { get; private set; }

        /// <summary>
        /// The two TL items get their visibility from the extra traction loss axes in
        /// UpdateVisibilties.
        /// </summary>
        public FilterItem TL { get; } = new AngularFilterItem("TLYaw", true, false, "Dedicated traction loss/dual traction loss Yaw");
        public FilterItem DualTLSway { get; } = new LinearFilterItem("DualTLSway", false, false, "Dedicated dual traction loss Sway");
        public FilterItem Yaw { get; } = new AngularFilterItem("Yaw", true, true, "Yaw") { ScaleSideEffects = true };
        public FilterItem Pitch { get; } = new AngularFilterItem("Pitch", true, true, "Pitch");
        public FilterItem Roll { get; } = new AngularFilterItem("Roll", true, true, "Roll");
        public FilterItem Heave { get; } = new LinearFilterItem("Heave", false, false, "Heave");
        public FilterItem Surge { get; } = new LinearFilterItem("Surge", false, false, "Surge");
        public FilterItem Sway { get; } = new LinearFilterItem("Sway", false, false, "Sway");

        public FilterItem DedicatedSway { get; } = new LinearFilterItem("DedicatedSway", false, false, "Dedicated Sway");
        public FilterItem DedicatedSurge { get; } = new LinearFilterItem("DedicatedSurge", false, false, "Dedicated Surge");
        public FilterItem DedicatedHeave { get; } = new LinearFilterItem("DedicatedHeave", false, false, "Dedicated Heave");
        public FilterItem DedicatedPitch { get; } = new AngularFilterItem("DedicatedPitch", true, false, "Dedicated Pitch");
        public FilterItem DedicatedRoll { get; } = new AngularFilterItem("DedicatedRoll", true, false, "Dedicated Roll");
        public FilterItem DedicatedYaw { get; } = new AngularFilterItem("DedicatedYaw", false, false, "Dedicated Yaw");

        public FilterItem DedicatedSurgeSecondary { get; } = new LinearFilterItem("DedicatedSurgeSecondary", false, false, "Dedicated Secondary Surge");
        public FilterItem SecondaryPitch { get; } = new AngularFilterItem("SecondaryPitch", false, false, "Secondary Pitch");
        public FilterItem SecondaryRoll { get; } = new AngularFilterItem("SecondaryRoll", false, false, "Secondary Roll");

        public void OnIsActiveChanged()
        {
            // The pair is only adjusted when OpenXRSettings exists.
            if (flip && _globalSettings.OpenXRSettings != null)
            {
                // Example with instances VR and XR: activating XR sets VR false and XR true
                // (already true, so nothing happens). Deactivating XR sets VR true and XR false
                // (already false). Exactly one of the pair stays active.
                if (IsActive)
                {
                    _globalSettings.OpenVRSettings.IsActive = _globalSettings.OpenVRSettings == this;
                    _globalSettings.OpenXRSettings.IsActive = _globalSettings.OpenXRSettings == this;
                }
                else
                {
                    _globalSettings.OpenVRSettings.IsActive = !(_globalSettings.OpenVRSettings == this);
                    _globalSettings.OpenXRSettings.IsActive = !(_globalSettings.OpenXRSettings == this);
                }
                    
            }
        }
        internal void UpdateVisibilties(Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            // The two booleans are passed as they stand. The result is turned into a list so that
            // it is enumerated once, while it is searched many times below.
            var inputAxis = device.GeometryAggregator.GetInputMotionAxis(MotionTarget.Primary, false, true).ToList();
            // TL shows for any of the three traction loss axes. DualTLSway shows only for the
            // front and rear millimetre ones, so a device reporting only ExtraTLDegrees shows TL
            // but hides DualTLSway.
            TL.IsVisible = inputAxis.Contains(MotionAxis.ExtraTLDegrees) ||
                inputAxis.Contains(MotionAxis.ExtraTLFrontMm) ||
                inputAxis.Contains(MotionAxis.ExtraTLRearMm);
            DualTLSway.IsVisible = inputAxis.Contains(MotionAxis.ExtraTLFrontMm) || inputAxis.Contains(MotionAxis.ExtraTLRearMm);
            Yaw.IsVisible = inputAxis.Contains(MotionAxis.YawDegrees);
            Pitch.IsVisible = inputAxis.Contains(MotionAxis.PitchDegrees);
            Roll.IsVisible = inputAxis.Contains(MotionAxis.RollDegrees);
            Heave.IsVisible = inputAxis.Contains(MotionAxis.HeaveMm);
            Surge.IsVisible = inputAxis.Contains(MotionAxis.SurgeMm);
            Sway.IsVisible = inputAxis.Contains(MotionAxis.SwayMm);

            DedicatedSurge.IsVisible = inputAxis.Contains(MotionAxis.ExtraSurgeMm);
            DedicatedSurgeSecondary.IsVisible = inputAxis.Contains(MotionAxis.ExtraSurgeSecondaryMm);
            DedicatedHeave.IsVisible = inputAxis.Contains(MotionAxis.ExtraHeaveMm);
            DedicatedSway.IsVisible = inputAxis.Contains(MotionAxis.ExtraSwayMm);
            DedicatedPitch.IsVisible = inputAxis.Contains(MotionAxis.ExtraPitchDegrees);
            DedicatedRoll.IsVisible = inputAxis.Contains(MotionAxis.ExtraRollDegrees);
            DedicatedYaw.IsVisible = inputAxis.Contains(MotionAxis.ExtraYawDegrees);

            // A null secondary axis set becomes an empty list, so the secondary items are hidden
            // instead of the code throwing.
            var inputAxisSec = device.GeometryAggregator.GetInputMotionAxis(MotionTarget.Secondary, false, true)?.ToList()??new List<MotionAxis>();
            SecondaryPitch.IsVisible = inputAxisSec.Contains(MotionAxis.PitchDegrees);
            SecondaryRoll.IsVisible = inputAxisSec.Contains(MotionAxis.RollDegrees);
            // Becomes false when the primary geometry is missing.
            PlatformSensorAvailable = device?.GetGeometry(MotionTarget.Primary)?.HasHardwareMCReport ?? false;
            // Every item gets the same flag, so the per-item value always matches this object's
            // value.
            foreach (var filter in FiltersList)
            {
                filter.PlatformSensorAvailable = PlatformSensorAvailable;
            }
        }

        
        
        /// <summary>
        /// Unlike UpdateVisibilties, this leaves item visibility alone. It only refreshes the
        /// physical sensor flag from the device's WitMotionManager and copies it to each item.
        /// </summary>
        public void UpdateUIData(Simhub.Plugins.Motion.Settings.MotionDevice device)
        {            
            PhyiscalSensorAvailable = device.WitMotionManager.IsEnabled;
            foreach (var filter in FiltersList)
            {
                filter.PhyiscalSensorAvailable = PhyiscalSensorAvailable;
            }
        }

        /// <summary>
        /// Each entry is an accessor, not an item, so the same axis can be taken from any settings
        /// instance. The order here fixes the order of FiltersList. The enumeration is built again
        /// on each read.
        /// </summary>
        public IEnumerable<Func<MotionCompensationFilterSettings, FilterItem>> Filters
        {
            get
            {
                yield return s => s.Roll;
                yield return s => s.Pitch;
                yield return s => s.Heave;
                yield return s => s.Sway;
                yield return s => s.Surge;
                yield return s => s.Yaw;
                yield return s => s.DedicatedSurge;
                yield return s => s.DedicatedSurgeSecondary;
                yield return s => s.DedicatedHeave;
                yield return s => s.DedicatedSway;
                yield return s => s.DedicatedPitch;
                yield return s => s.DedicatedRoll;
                yield return s => s.DedicatedYaw;
                yield return s => s.TL;
                yield return s => s.DualTLSway;
                yield return s => s.SecondaryRoll;
                yield return s => s.SecondaryPitch;
            }
        }

        /// <summary>
        /// Applies each accessor to this instance. It is lazy, so every loop walks all 17 items
        /// again.
        /// </summary>
        public IEnumerable<FilterItem> FiltersList
        {
            get
            {
                foreach (var filter in Filters)
                {
                    yield return filter(this);
                }
            }
        }

        /// <summary>
        /// Defaults to true. The setter notifies only on a real change.
        /// </summary>
        private bool enableTLCor = true;
        public bool EnableTLCor
        {
            get => enableTLCor;
            set
            {
                if (enableTLCor == value) return;
                enableTLCor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnableTLCor)));
            }
        }

        /// <summary>
        /// Defaults to true. The setter follows the same change-only notification pattern.
        /// </summary>
        private bool enablePrimaryPlatformCor = true;
        public bool EnablePrimaryPlatformCor
        {
            get => enablePrimaryPlatformCor;
            set
            {
                if (enablePrimaryPlatformCor == value) return;
                enablePrimaryPlatformCor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnablePrimaryPlatformCor)));
            }
        }

        /// <summary>
        /// The attribute targets the compiler-generated backing field, which keeps subscriber
        /// delegates out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
