/*
 * Holds one motion profile's settings as an observable object that is saved to and loaded from
 * JSON. It covers per-category gains for the primary and secondary targets, gear-change,
 * flight-touch, pit and low-speed dampening, crash detection triggers and strength, global
 * smoothing and a format version. Each setter ignores an unchanged value, stores the new one and
 * raises PropertyChanged for itself and for the derived flags and description texts that read it,
 * so bound summaries refresh on their own. Gain and level changes reach listeners through separate
 * events. Json.NET callbacks rebuild the gain dictionaries around a load and switch crash
 * detection off when no trigger is left.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.Motion.Models;

namespace Simhub.Plugins.Motion.Settings
{
    public partial class ProfileSettings
        : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 0. Changes go through GlobalSmoothing, which raises OnLevelsValuesUpdated as
        /// well as PropertyChanged.
        /// </summary>
        private double _globalSmoothing;
        /// <summary>
        /// New instances start at version 2. A file without a Version entry loads as 1 instead,
        /// because of the DefaultValue and Populate settings on the Version property.
        /// </summary>
        private int _version = 2;

        /// <summary>
        /// Both the primary and secondary gains carry JsonProperty here, so Json.NET saves and
        /// restores them even though they are internal. After a load, InitGains fills in any
        /// entries the file did not provide.
        /// </summary>
        [JsonProperty]
        internal Dictionary<MotionCategory, CategoryGain> CategoryGains { get; } = new ();
        /// <summary>
        /// Entries used when a caller asks for MotionTarget.Secondary. GetGain and GetGainValue
        /// pick this dictionary only for Secondary; any other target reads CategoryGains.
        /// </summary>
        [JsonProperty]
        internal Dictionary<MotionCategory, CategoryGain> SecondaryCategoryGains { get; } = new();

        /// <summary>
        /// Get-only and created with the instance, so the object is never replaced and references
        /// held elsewhere stay valid for the profile's lifetime.
        /// </summary>
        public ContinuousAngleSettings ContinuousAngleSettings
        {
            get;
        } = new ();

        /// <summary>
        /// Center of the rotation to use, in the vehicle space referential
        /// </summary>
        public CenterOfRotationOffset CenterOfRotationOffset
        {
            get;
        } = new ();

        /// <summary>
        /// Override for the primary target. GetActuatorStrokeLimitAndOffsetOverride returns it for
        /// any target other than Secondary.
        /// </summary>
        public ActuatorStrokeLimitAndOffsetOverride ActuatorStrokeLimitAndOffsetOverride 
        { 
            get; 
        } = new();

        /// <summary>
        /// Counterpart used only when MotionTarget.Secondary is requested.
        /// </summary>
        public ActuatorStrokeLimitAndOffsetOverride SecondaryActuatorStrokeLimitAndOffsetOverride
        {
            get;
        } = new();

        /// <summary>
        /// Json.NET also runs this constructor before it reads a file, which is why
        /// OnDeserializingMethod has to empty the dictionaries that InitGains fills here.
        /// </summary>
        public ProfileSettings()
        {
            InitGains();
        }
        
        /// <summary>
        /// Backing values for the obsolete gain properties, with defaults of 75 for motion and 100
        /// for the others. Their public properties are still serialized, so older files keep
        /// round-tripping.
        /// </summary>
        private double _motionGain = 75;
        private double _tractionLossGain = 100;
        private double _hapticsGain = 100;
        private double _beltTensionerGain = 100;
        /// <summary>
        /// Defaults for new profiles: gear and flight-touch filtering on for motion, belt gear
        /// filtering off, and crash detection on with both triggers. Delays are in milliseconds and
        /// rates are percentages, as the description texts show.
        /// </summary>
        private bool _beltRemoveGearChangeArtefacts;
        private int _beltRemoveGearChangeArtefactsDelay = 400;
        private double _beltRemoveGearChangeArtefactsRate = 50;
        private bool _removeGearChangeArtefacts = true;
        private int _removeGearChangeArtefactsDelay = 800;
        private double _removeGearChangeArtefactsRate = 70;
        private bool _removeFlightTouchArtefacts = true;
        private int _removeFlightTouchArtefactsDelay = 800;
        private double _removeFlightTouchArtefactsRate = 95;
        private bool _beltRemoveFlightTouchArtefacts = true;
        private int _beltRemoveFlightTouchArtefactsDelay = 800;
        private double _beltRemoveFlightTouchArtefactsRate = 95;
        private bool _showRevisionsModule;
        /// <summary>
        /// Backs LowSpeedAccelerationsDampening despite its name; it is off by default.
        /// </summary>
        private bool _pitDampening;
        private double _lowSpeedAccelerationsDampeningSpeed = 15;
        private bool _flightOnGroundDampening = true;
        private bool _pitSpeedLimiterDampening = true;
        private bool _removePitArtefactsArtefacts = true;
        private bool _crashDetectionAccelerations = true;
        private bool _crashDetectionAccelerationsDeltaMode;
        private bool _crashDetectionAccelerationsIgnorePositiveHeave;
        private double _crashDetectionAccelerationThreshold = 40;
        private bool _crashDetectionEnabled = true;
        private bool _crashDetectionAngles = true;
        private double _crashDetectionAnglesThreshold = 20;
        private double _crashDetectionAccelerationsDuration = 2000;
        private double _crashDetectionAccelerationsRate = 100;
        private double _crashDetectionAnglesDuration = 2000;
        private bool _useSanitizedValuesForMotion = true;

        /// <summary>
        /// Runs before Json.NET fills the object. Clearing both dictionaries drops the defaults the
        /// constructor added, so only entries present in the file remain when OnDeserializedMethod
        /// runs.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            CategoryGains.Clear();
            SecondaryCategoryGains.Clear();
        }

        /// <summary>
        /// Runs after all members have been read, so InitGains sees the loaded entries before
        /// filling in the rest.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            InitGains();

            // A file can hold Enabled = true with both triggers off. The setter turns that into a
            // plain disabled state, and PropertyChanged fires for AnyCrashFilter and the
            // description.
            if(CrashDetectionEnabled && !CrashDetectionAngles && !CrashDetectionAccelerations)
                CrashDetectionEnabled = false;
        }
        
        #region Gains

       
        /// <summary>
        /// Limits a percentage to 0–100: 120 gives 100, -5 gives 0 and 42.5 stays 42.5.
        /// </summary>
        private double Clamp(double value) => Math.Max(0, Math.Min(100, value));

        #endregion

        #region Propertynotifications

        /// <summary>
        /// Shortcut to the primary MotionGlobal entry, not persisted on its own. It is null if the
        /// dictionary has no such key, and no PropertyChanged is raised for it when entries change.
        /// </summary>
        [JsonIgnore]
        public CategoryGain GainMotionGlobal => GetGain(MotionCategory.MotionGlobal, MotionTarget.Primary);
        
        [JsonIgnore]
        public CategoryGain GainHaptics => GetGain(MotionCategory.Haptic, MotionTarget.Primary);
        
        [JsonIgnore]
        public CategoryGain GainBeltTensioner => GetGain(MotionCategory.BeltTensioner, MotionTarget.Primary);

        /// <summary>
        /// Kept only for older profile files. The equality guard avoids notifying when a load
        /// writes back the same value.
        /// </summary>
        [Obsolete]
        public double MotionGain
        {
            get => _motionGain;
            set
            {
                if(_motionGain == value)
                    return;

                _motionGain = value;
                RaisePropertyChanged(nameof(MotionGain));
            }
        }
        
        [Obsolete]
        public double TractionLossGain
        {
            get => _tractionLossGain;
            set
            {
                if(_tractionLossGain == value)
                    return;

                _tractionLossGain = value;
                RaisePropertyChanged(nameof(TractionLossGain));
            }
        }
        
        [Obsolete]
        public double HapticsGain
        {
            get => _hapticsGain;
            set
            {
                if(_hapticsGain == value)
                    return;

                _hapticsGain = value;
                RaisePropertyChanged(nameof(HapticsGain));
            }
        }
        
        [Obsolete]
        public double BeltTensionerGain
        {
            get => _beltTensionerGain;
            set
            {
                if(_beltTensionerGain == value)
                    return;

                _beltTensionerGain = value;
                RaisePropertyChanged(nameof(BeltTensionerGain));
            }
        }

        [JsonIgnore]
        public bool AnyGearFilter => RemoveGearChangeArtefacts || BeltRemoveGearChangeArtefacts;

        /// <summary>
        /// Notifies AnyGearFilter and the belt description before its own name, because both
        /// getters read this flag.
        /// </summary>
        public bool BeltRemoveGearChangeArtefacts
        {
            get => _beltRemoveGearChangeArtefacts;
            set
            {
                if(_beltRemoveGearChangeArtefacts == value)
                    return;

                _beltRemoveGearChangeArtefacts = value;
                RaisePropertyChanged(nameof(AnyGearFilter));
                RaisePropertyChanged(nameof(BeltGearArtefactsDescription));
                RaisePropertyChanged(nameof(BeltRemoveGearChangeArtefacts));
            }
        }

        /// <summary>
        /// Delay in milliseconds shown in BeltGearArtefactsDescription, so that text is refreshed
        /// too.
        /// </summary>
        public int BeltRemoveGearChangeArtefactsDelay
        {
            get => _beltRemoveGearChangeArtefactsDelay;
            set
            {
                if(_beltRemoveGearChangeArtefactsDelay == value)
                    return;

                _beltRemoveGearChangeArtefactsDelay = value;
                RaisePropertyChanged(nameof(BeltGearArtefactsDescription));
                RaisePropertyChanged(nameof(BeltRemoveGearChangeArtefactsDelay));
            }
        }

        public double BeltRemoveGearChangeArtefactsRate
        {
            get => _beltRemoveGearChangeArtefactsRate;
            set
            {
                if(_beltRemoveGearChangeArtefactsRate == value)
                    return;

                _beltRemoveGearChangeArtefactsRate = value;
                RaisePropertyChanged(nameof(BeltGearArtefactsDescription));
                RaisePropertyChanged(nameof(BeltRemoveGearChangeArtefactsRate));
            }
        }
        /// <summary>
        /// The motion-side gear filter. Changing it affects AnyGearFilter and
        /// GearArtefactsDescription, which both read it.
        /// </summary>
        public bool RemoveGearChangeArtefacts
        {
            get => _removeGearChangeArtefacts;
            set
            {
                if(_removeGearChangeArtefacts == value)
                    return;

                _removeGearChangeArtefacts = value;
                RaisePropertyChanged(nameof(AnyGearFilter));
                RaisePropertyChanged(nameof(GearArtefactsDescription));
                RaisePropertyChanged(nameof(RemoveGearChangeArtefacts));
            }
        }

        public int RemoveGearChangeArtefactsDelay
        {
            get => _removeGearChangeArtefactsDelay;
            set
            {
                if(_removeGearChangeArtefactsDelay == value)
                    return;

                _removeGearChangeArtefactsDelay = value;
                RaisePropertyChanged(nameof(GearArtefactsDescription));
                RaisePropertyChanged(nameof(RemoveGearChangeArtefactsDelay));
            }
        }

        /// <summary>
        /// Percentage shown with the "0" format: 70.4 appears as "Dampening 70% for 800ms".
        /// </summary>
        public double RemoveGearChangeArtefactsRate
        {
            get => _removeGearChangeArtefactsRate;
            set
            {
                if(_removeGearChangeArtefactsRate == value)
                    return;

                _removeGearChangeArtefactsRate = value;
                RaisePropertyChanged(nameof(GearArtefactsDescription));
                RaisePropertyChanged(nameof(RemoveGearChangeArtefactsRate));
            }
        }

        /// <summary>
        /// Only FlightTouchDescription depends on this flag, so no aggregate flag is notified.
        /// </summary>
        public bool RemoveFlightTouchArtefacts
        {
            get => _removeFlightTouchArtefacts;
            set
            {
                if(_removeFlightTouchArtefacts == value)
                    return;

                _removeFlightTouchArtefacts = value;
                RaisePropertyChanged(nameof(FlightTouchDescription));
                RaisePropertyChanged(nameof(RemoveFlightTouchArtefacts));
            }
        }

        public int RemoveFlightTouchArtefactsDelay
        {
            get => _removeFlightTouchArtefactsDelay;
            set
            {
                if(_removeFlightTouchArtefactsDelay == value)
                    return;

                _removeFlightTouchArtefactsDelay = value;
                RaisePropertyChanged(nameof(FlightTouchDescription));
                RaisePropertyChanged(nameof(RemoveFlightTouchArtefactsDelay));
            }
        }

        /// <summary>
        /// Shown unformatted in FlightTouchDescription, so 95.5 appears as "95.5%" rather than
        /// being rounded.
        /// </summary>
        public double RemoveFlightTouchArtefactsRate
        {
            get => _removeFlightTouchArtefactsRate;
            set
            {
                if(_removeFlightTouchArtefactsRate == value)
                    return;

                _removeFlightTouchArtefactsRate = value;
                RaisePropertyChanged(nameof(FlightTouchDescription));
                RaisePropertyChanged(nameof(RemoveFlightTouchArtefactsRate));
            }
        }

        public bool BeltRemoveFlightTouchArtefacts
        {
            get => _beltRemoveFlightTouchArtefacts;
            set
            {
                if(_beltRemoveFlightTouchArtefacts == value)
                    return;

                _beltRemoveFlightTouchArtefacts = value;
                RaisePropertyChanged(nameof(BeltFlightTouchDescription));
                RaisePropertyChanged(nameof(BeltRemoveFlightTouchArtefacts));
            }
        }

        public int BeltRemoveFlightTouchArtefactsDelay
        {
            get => _beltRemoveFlightTouchArtefactsDelay;
            set
            {
                if(_beltRemoveFlightTouchArtefactsDelay == value)
                    return;

                _beltRemoveFlightTouchArtefactsDelay = value;
                RaisePropertyChanged(nameof(BeltFlightTouchDescription));
                RaisePropertyChanged(nameof(BeltRemoveFlightTouchArtefactsDelay));
            }
        }

        public double BeltRemoveFlightTouchArtefactsRate
        {
            get => _beltRemoveFlightTouchArtefactsRate;
            set
            {
                if(_beltRemoveFlightTouchArtefactsRate == value)
                    return;

                _beltRemoveFlightTouchArtefactsRate = value;
                RaisePropertyChanged(nameof(BeltFlightTouchDescription));
                RaisePropertyChanged(nameof(BeltRemoveFlightTouchArtefactsRate));
            }
        }

        /// <summary>
        /// Kept only so older files still load. Nothing else in this class reads it.
        /// </summary>
        [Obsolete]
        public bool ShowRevisionsModule
        {
            get => _showRevisionsModule;
            set
            {
                if(_showRevisionsModule == value)
                    return;

                _showRevisionsModule = value;
                RaisePropertyChanged(nameof(ShowRevisionsModule));
            }
        }

        /// <summary>
        /// Stored in _pitDampening. It drives LowSpeedDampeningDescription, which is notified along
        /// with the property.
        /// </summary>
        public bool LowSpeedAccelerationsDampening
        {
            get => _pitDampening;
            set
            {
                if(_pitDampening == value)
                    return;

                _pitDampening = value;
                RaisePropertyChanged(nameof(LowSpeedDampeningDescription));
                RaisePropertyChanged(nameof(LowSpeedAccelerationsDampening));
            }
        }

        /// <summary>
        /// Two texts read this speed, LowSpeedDescription and LowSpeedDampeningDescription, so both
        /// are notified. SetProfileDefaults sets it to 80.
        /// </summary>
        public double LowSpeedAccelerationsDampeningSpeed
        {
            get => _lowSpeedAccelerationsDampeningSpeed;
            set
            {
                if(_lowSpeedAccelerationsDampeningSpeed == value)
                    return;

                _lowSpeedAccelerationsDampeningSpeed = value;
                RaisePropertyChanged(nameof(LowSpeedDescription));
                RaisePropertyChanged(nameof(LowSpeedDampeningDescription));
                RaisePropertyChanged(nameof(LowSpeedAccelerationsDampeningSpeed));
            }
        }

        public bool FlightOnGroundDampening
        {
            get => _flightOnGroundDampening;
            set
            {
                if(_flightOnGroundDampening == value)
                    return;

                _flightOnGroundDampening = value;
                RaisePropertyChanged(nameof(FlightOnGroundDampening));
            }
        }

        /// <summary>
        /// Together with RemovePitArtefactsArtefacts it decides PitArtefactDescription: either flag
        /// being on shows the active text.
        /// </summary>
        public bool PitSpeedLimiterDampening
        {
            get => _pitSpeedLimiterDampening;
            set
            {
                if(_pitSpeedLimiterDampening == value)
                    return;

                _pitSpeedLimiterDampening = value;
                RaisePropertyChanged(nameof(PitArtefactDescription));
                RaisePropertyChanged(nameof(PitSpeedLimiterDampening));
            }
        }

        public bool RemovePitArtefactsArtefacts
        {
            get => _removePitArtefactsArtefacts;
            set
            {
                if(_removePitArtefactsArtefacts == value)
                    return;

                _removePitArtefactsArtefacts = value;
                RaisePropertyChanged(nameof(PitArtefactDescription));
                RaisePropertyChanged(nameof(RemovePitArtefactsArtefacts));
            }
        }

        /// <summary>
        /// One of the two crash triggers. CanRemoveDetection, AnyCrashFilter and both crash texts
        /// read it, so all of them are notified.
        /// </summary>
        public bool CrashDetectionAccelerations
        {
            get => _crashDetectionAccelerations;
            set
            {
                if(_crashDetectionAccelerations == value)
                    return;

                _crashDetectionAccelerations = value;
                RaisePropertyChanged(nameof(CanRemoveDetection));
                RaisePropertyChanged(nameof(AnyCrashFilter));
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAccelerations));
            }
        }

        /// <summary>
        /// True only when both triggers are on: both on counts 2 and gives true, one on counts 1
        /// and gives false. The UI can use it to stop the last trigger being turned off.
        /// </summary>
        [JsonIgnore]
        public bool CanRemoveDetection{
            get
            {
                var count = (CrashDetectionAccelerations ? 1 : 0) + (CrashDetectionAngles ? 1 : 0);
                return count > 1;
            }
        }

        /// <summary>
        /// Switches the acceleration text between "Delta" and "Absolute". SetProfileDefaults turns
        /// it on for WreckFest.
        /// </summary>
        public bool CrashDetectionAccelerationsDeltaMode
        {
            get => _crashDetectionAccelerationsDeltaMode;
            set
            {
                if(_crashDetectionAccelerationsDeltaMode == value)
                    return;

                _crashDetectionAccelerationsDeltaMode = value;
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDeltaMode));
            }
        }

        /// <summary>
        /// Adds the ignores-heave suffix to both crash texts.
        /// </summary>
        public bool CrashDetectionAccelerationsIgnorePositiveHeave
        {
            get => _crashDetectionAccelerationsIgnorePositiveHeave;
            set
            {
                if(_crashDetectionAccelerationsIgnorePositiveHeave == value)
                    return;

                _crashDetectionAccelerationsIgnorePositiveHeave = value;
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsIgnorePositiveHeave));
            }
        }

        /// <summary>
        /// Shown rounded to whole m/s² in both crash texts, so 40.6 appears as 41.
        /// </summary>
        public double CrashDetectionAccelerationThreshold
        {
            get => _crashDetectionAccelerationThreshold;
            set
            {
                if(_crashDetectionAccelerationThreshold == value)
                    return;

                _crashDetectionAccelerationThreshold = value;
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAccelerationThreshold));
            }
        }

        /// <summary>
        /// Crash filtering counts as active only when the master switch and at least one trigger
        /// are on. Disabled with both triggers on still gives false.
        /// </summary>
        [JsonIgnore]
        public bool AnyCrashFilter => CrashDetectionEnabled && (CrashDetectionAngles || CrashDetectionAccelerations);

        /// <summary>
        /// Master switch. It can be on while both triggers are off; the description then reads "No
        /// triggers enabled" until the next load clears it.
        /// </summary>
        public bool CrashDetectionEnabled
        {
            get => _crashDetectionEnabled;
            set
            {
                if(_crashDetectionEnabled == value)
                    return;

                _crashDetectionEnabled = value;
                RaisePropertyChanged(nameof(AnyCrashFilter));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionEnabled));
            }
        }

        /// <summary>
        /// Second crash trigger. It notifies the same dependents as CrashDetectionAccelerations.
        /// </summary>
        public bool CrashDetectionAngles
        {
            get => _crashDetectionAngles;
            set
            {
                if(_crashDetectionAngles == value)
                    return;

                _crashDetectionAngles = value;
                RaisePropertyChanged(nameof(CanRemoveDetection));
                RaisePropertyChanged(nameof(AnyCrashFilter));
                RaisePropertyChanged(nameof(CrashDetectionAnglesDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAngles));
            }
        }

        public double CrashDetectionAnglesThreshold
        {
            get => _crashDetectionAnglesThreshold;
            set
            {
                if(_crashDetectionAnglesThreshold == value)
                    return;

                _crashDetectionAnglesThreshold = value;
                RaisePropertyChanged(nameof(CrashDetectionAnglesDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashDetectionAnglesThreshold));
            }
        }

        /// <summary>
        /// The duration and rate settings feed no description text, so each setter notifies only
        /// its own name.
        /// </summary>
        public double CrashDetectionAccelerationsDuration
        {
            get => _crashDetectionAccelerationsDuration;
            set
            {
                if(_crashDetectionAccelerationsDuration == value)
                    return;

                _crashDetectionAccelerationsDuration = value;
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsDuration));
            }
        }

        public double CrashDetectionAccelerationsRate
        {
            get => _crashDetectionAccelerationsRate;
            set
            {
                if(_crashDetectionAccelerationsRate == value)
                    return;

                _crashDetectionAccelerationsRate = value;
                RaisePropertyChanged(nameof(CrashDetectionAccelerationsRate));
            }
        }

        public double CrashDetectionAnglesDuration
        {
            get => _crashDetectionAnglesDuration;
            set
            {
                if(_crashDetectionAnglesDuration == value)
                    return;

                _crashDetectionAnglesDuration = value;
                RaisePropertyChanged(nameof(CrashDetectionAnglesDuration));
            }
        }

        /// <summary>
        /// PropertyChanged carries per-property UI updates. OnGainsValuesUpdated and
        /// OnLevelsValuesUpdated are raised by RaiseGainValuesChanged and
        /// RaiseGlobalSmoothingChanged below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnGainsUpdated;
        public event EventHandler OnGainsValuesUpdated;
        public event EventHandler OnLevelsValuesUpdated;

        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Propertynotifications

        /// <summary>
        /// Returns a separate instance built by JsonCloneSimple instead of this one, so the running
        /// side can be handed its own copy.
        /// </summary>
        internal ProfileSettings GetRunningCopy()
        {
            var copy = this.JsonCloneSimple<ProfileSettings>();
            return copy;
        }

        /// <summary>
        /// Applies game-specific defaults through the setters, so notifications fire for values
        /// that actually change.
        /// </summary>
        internal void SetProfileDefaults(GameReaderCommon.GameFamily gameFamily)
        {
            // Low speed setting, adjusted for different games
            LowSpeedAccelerationsDampeningSpeed = 80;

            // Game specific changes
            if(gameFamily == GameReaderCommon.GameFamily.WreckFest)
            {
                // For WreckFest, acceleration crash detection switches to delta mode. The
                // threshold of 40 matches the field default, so that setter only notifies if the
                // value had been changed earlier.
                CrashDetectionAccelerationsDeltaMode = true;
                CrashDetectionAccelerationThreshold = 40;
            }
        }

        
        /// <summary>
        /// Crash filter strength from -2 (Minimal) to 2 (Maximum). The default of 0 is Balanced,
        /// with multiplier 1.3.
        /// </summary>
        private int _crashFilterPreset;

        /// <summary>
        /// With the defaults this reads "Dampening 70% for 800ms"; when the filter is off it reads
        /// "Disabled".
        /// </summary>
        [JsonIgnore]
        public string GearArtefactsDescription => !RemoveGearChangeArtefacts ? "Disabled" : $"Dampening {RemoveGearChangeArtefactsRate:0}% for {RemoveGearChangeArtefactsDelay}ms";

        [JsonIgnore]
        public string BeltGearArtefactsDescription => !BeltRemoveGearChangeArtefacts ? "Disabled" : $"Dampening {BeltRemoveGearChangeArtefactsRate:0}% for {BeltRemoveGearChangeArtefactsDelay}ms";

        /// <summary>
        /// Prints the speed unformatted: 15 gives "Below 15km/h".
        /// </summary>
        [JsonIgnore]
        public string LowSpeedDescription => $"Below {LowSpeedAccelerationsDampeningSpeed}km/h";

        [JsonIgnore]
        public string FlightTouchDescription => RemoveFlightTouchArtefacts ? $"Dampening {RemoveFlightTouchArtefactsRate}% for {RemoveFlightTouchArtefactsDelay}ms" : "Disabled";

        [JsonIgnore]
        public string BeltFlightTouchDescription => BeltRemoveFlightTouchArtefacts ? $"Dampening {BeltRemoveFlightTouchArtefactsRate}% for {BeltRemoveFlightTouchArtefactsDelay}ms" : "Disabled";

        /// <summary>
        /// Default state is "Disabled" because _pitDampening starts false. When on with 80 it reads
        /// "Active under 80 km/h".
        /// </summary>
        [JsonIgnore]
        public string LowSpeedDampeningDescription => LowSpeedAccelerationsDampening ? $"Active under {LowSpeedAccelerationsDampeningSpeed} km/h" : "Disabled";
        /// <summary>
        /// Either pit flag turns on the active text; both off gives "Disabled".
        /// </summary>
        [JsonIgnore]
        public string PitArtefactDescription => PitSpeedLimiterDampening || RemovePitArtefactsArtefacts ? "Dampening active during pit limiter" : "Disabled";

        /// <summary>
        /// With the defaults this reads "Absolute mode · Threshold 40 m/s²", and the heave suffix
        /// is appended only when that option is on.
        /// </summary>
        [JsonIgnore]
        public string CrashDetectionAccelerationsDescription => CrashDetectionAccelerations ? $"{(CrashDetectionAccelerationsDeltaMode ? "Delta" : "Absolute")} mode · Threshold {CrashDetectionAccelerationThreshold:0} m/s²" + (CrashDetectionAccelerationsIgnorePositiveHeave ? " · Ignores positive heave" : "") : "Disabled";
        /// <summary>
        /// The "0.0" format always shows one decimal: 20 gives "Threshold 20.0°".
        /// </summary>
        [JsonIgnore]
        public string CrashDetectionAnglesDescription => CrashDetectionAngles ? $"Threshold {CrashDetectionAnglesThreshold:0.0}°" : "Disabled";

        /// <summary>
        /// Summary of the whole crash setup. The strength text is appended only when at least one
        /// trigger is on.
        /// </summary>
        [JsonIgnore]
        public string CrashDetectionDescription
        {
            get
            {
                if(!CrashDetectionEnabled) return "Disabled";

                // Collects one fragment per active trigger; the fragments are joined with " + ".
                var parts = new System.Collections.Generic.List<string>();
                if(CrashDetectionAccelerations)
                {
                    var modeStr = CrashDetectionAccelerationsDeltaMode ? "delta" : "absolute";
                    var accelPart = $"High acceleration ≥ {CrashDetectionAccelerationThreshold:0} m/s² ({modeStr})";
                    if(CrashDetectionAccelerationsIgnorePositiveHeave)
                        accelPart += ", ignores +heave";
                    parts.Add(accelPart);
                }
                if(CrashDetectionAngles)
                    parts.Add($"Instant angle change ≥ {CrashDetectionAnglesThreshold:0.#}°");

                if(parts.Count == 0) return "No triggers enabled";
                // With the defaults this gives "High acceleration ≥ 40 m/s² (absolute) + Instant
                // angle change ≥ 20° · Balanced protection".
                return string.Join(" + ", parts) + " · " + CrashFilterStrengthDescription;
            }
        }

        [JsonIgnore]
        public string CrashFilterStrengthDescription
        {
            get
            {
                // Values outside -2..2 fall back to the Balanced text.
                switch(CrashFilterPreset)
                {
                case -2:
                    return "Minimal protection";
                case -1:
                    return "Loose protection";
                case 0:
                    return "Balanced protection";
                case 1:
                    return "Strict protection";
                case 2:
                    return "Maximum protection";
                default:
                    return "Balanced protection";
                }
            }
        }

        /// <summary>
        /// Maps the preset to a factor: -2 gives 1.75, 0 gives 1.3 and 2 gives 0.3, so the factor
        /// falls as protection gets stricter. Any value outside -2..2 returns 1.0.
        /// </summary>
        public double GetCrashFilterMultiplier()
        {
            switch(CrashFilterPreset)
            {
            case -2:
                return 1.75;
            case -1:
                return 1.52;
            case 0:
                return 1.3;
            case 1:
                return 0.75;
            case 2:
                return 0.3;
            default:
                return 1.0;
            }
        }

        /// <summary>
        /// Changing the preset alters the strength text, which is embedded in
        /// CrashDetectionDescription, so both are notified before the preset itself.
        /// </summary>
        public int CrashFilterPreset
        {
            get => _crashFilterPreset;
            set
            {
                if(_crashFilterPreset == value)
                    return;

                _crashFilterPreset = value;
                RaisePropertyChanged(nameof(CrashFilterStrengthDescription));
                RaisePropertyChanged(nameof(CrashDetectionDescription));
                RaisePropertyChanged(nameof(CrashFilterPreset));
            }
        }

        /// <summary>
        /// Chooses the dictionary by target, where only Secondary selects the secondary one. It
        /// returns null rather than throwing when the category has no entry.
        /// </summary>
        public CategoryGain GetGain(MotionCategory motionCategory, MotionTarget motionTarget) 
            => motionTarget == MotionTarget.Secondary ? SecondaryCategoryGains.GetValueOrDefault(motionCategory, null) : CategoryGains.GetValueOrDefault(motionCategory, null);

        /// <summary>
        /// Turns a percentage gain into a factor: a Gain of 75 returns 0.75. A missing entry counts
        /// as 100, giving 1.0, so an absent category leaves the signal unchanged.
        /// </summary>
        internal double GetGainValue(MotionCategory motionCategory, MotionTarget motionTarget)
        {
            var gains = motionTarget == MotionTarget.Secondary ? SecondaryCategoryGains.GetValueOrDefault(motionCategory, null) : CategoryGains.GetValueOrDefault(motionCategory, null);
            return (gains?.Gain ?? 100)/100.0;
        }

        /// <summary>
        /// Gain value changes also raise the levels event, while smoothing changes raise only the
        /// levels event.
        /// </summary>
        internal void RaiseGainValuesChanged()
        {
            OnGainsValuesUpdated?.Invoke(this, EventArgs.Empty);
            OnLevelsValuesUpdated?.Invoke(this, EventArgs.Empty);
        }
        
        internal void RaiseGlobalSmoothingChanged()
        {
            OnLevelsValuesUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same target rule as GetGain: Secondary returns the secondary override and any other
        /// value returns the primary one.
        /// </summary>
        public ActuatorStrokeLimitAndOffsetOverride GetActuatorStrokeLimitAndOffsetOverride(MotionTarget target)
        {
            return target == MotionTarget.Secondary ? SecondaryActuatorStrokeLimitAndOffsetOverride : ActuatorStrokeLimitAndOffsetOverride;
        }

        #region PropertyChanged

        /// <summary>
        /// Runtime-only state set from outside; CanSanitizeMotionValues is JsonIgnore, so this
        /// value is never saved.
        /// </summary>
        private bool _canSanitizeMotionValues;

        /// <summary>
        /// Persisted preference that defaults to true. Whether sanitizing is possible is tracked
        /// apart from it in CanSanitizeMotionValues.
        /// </summary>
        public bool UseSanitizedValuesForMotion
        {
            get => _useSanitizedValuesForMotion;
            set
            {
                if(_useSanitizedValuesForMotion == value)
                    return;

                _useSanitizedValuesForMotion = value;
                RaisePropertyChanged(nameof(UseSanitizedValuesForMotion));
            }
        }

        [JsonIgnore]
        public bool CanSanitizeMotionValues
        {
            get => _canSanitizeMotionValues;
            set
            {
                if(_canSanitizeMotionValues == value)
                    return;

                _canSanitizeMotionValues = value;
                RaisePropertyChanged(nameof(CanSanitizeMotionValues));
            }
        }

        /// <summary>
        /// Level listeners are told first, through OnLevelsValuesUpdated, and then the bound
        /// property is notified.
        /// </summary>
        public double GlobalSmoothing
        {
            get => _globalSmoothing;
            set
            {
                if(_globalSmoothing == value)
                    return;

                _globalSmoothing = value;
                RaiseGlobalSmoothingChanged();
                RaisePropertyChanged(nameof(GlobalSmoothing));
            }
        }

        /// <summary>
        /// On load, a missing Version entry is populated with 1 instead of keeping the field's 2. A
        /// file saved before versioning therefore reads as 1, while the value is still written on
        /// save.
        /// </summary>
        [JsonProperty(
            DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(1)]
        public int Version
        {
            get => _version;
            set
            {
                if(_version == value)
                    return;

                _version = value;
                RaisePropertyChanged(nameof(Version));
            }
        }

        #endregion
    }
}
