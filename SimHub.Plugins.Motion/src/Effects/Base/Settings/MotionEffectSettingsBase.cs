/*
 * Base class for motion effect settings that turns changes to its own properties, correction
 * curve, acceleration filter, washout settings or child output settings into one settings-changed
 * event, which also asks the bound effect to reapply its settings. The constructor checks at
 * runtime that simple-range classes declare no negative/positive range properties, then wires the
 * event subscriptions for whichever optional interfaces the subclass implements. Isolation and
 * mute state are not stored here but forwarded to Effect. Serialization callbacks toggle
 * IsDeserializing and call virtual hooks, and GetRunningCopy makes a JSON clone and reattaches the
 * runtime state that JSON skips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using TaltaZa;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class MotionEffectSettingsBase : INotifyPropertyChanged, IMotionEffectSettings
    {
        private IMotionEffect effect;
        private bool isEnabled;
        private string presetName;
        private bool isDeserializing;

        [JsonIgnore]
        public virtual bool ShowSoftLimitSettings => true;

        [JsonIgnore]
        public virtual bool ShowWashout => true;

        [JsonIgnore]
        public virtual bool ShowCorrectionCurve => true;

        private int settingsVersion = 1;

        public int SettingsVersion
        {
            get { return settingsVersion; }
            set
            {
                if (settingsVersion == value) return;
                settingsVersion = value;
                NotifyPropertyChanged(nameof(SettingsVersion));
            }
        }

        public MotionEffectSettingsBase()
        {
            ChildOuputSettingsStore = new ChildOuputSettingsStore(this);

            // Reflection check on the concrete type: a class that implements ISimpleRangeSettings
            // without INegativePositiveRangeSettings must not declare SeparatePositiveNegative or
            // MaxOutputRangeNegative. If it does, construction breaks into the debugger and then
            // throws.
            if (this is ISimpleRangeSettings && !(this is INegativePositiveRangeSettings))
            {
                if (this.GetType().GetProperty("SeparatePositiveNegative") != null ||
                    this.GetType().GetProperty("MaxOutputRangeNegative") != null)
                {
                    System.Diagnostics.Debugger.Break();
                    throw new InvalidOperationException($"The settings class {this.GetType().Name} implements ISimpleRangeSettings but has properties that are only valid for INegativePositiveRangeSettings. Please remove the properties or implement INegativePositiveRangeSettings.");
                }
            }

            // This runs in the base constructor, before the subclass constructor body.
            // CorrectionCurve, and likewise AccelerationFilter and WashoutSettings below, must
            // therefore already be set by a subclass field initializer, or the dereference fails.
            if (this is ICorrectionCurve correctionCurveOwner)
            {
                correctionCurveOwner.CorrectionCurve.GammaFilter.Settings = this;
                correctionCurveOwner.CorrectionCurve.PropertyChanged += (s, e) => RaiseSettingsChanged();
            }

            // Every property change except Effect raises the settings change. Setting Effect still
            // causes one indirectly, because its setter first notifies IsIsolated and the muted
            // properties. Changes to IsDeserializing also trigger it.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Effect))
                    RaiseSettingsChanged();
            };

            if (this is IAccelerationEffectSettings accelSettings)
            {
                accelSettings.AccelerationFilter.PropertyChanged += (s, e) => RaiseSettingsChanged();
            }

            if (this is IWashoutEffectSettings washoutSettings)
            {
                washoutSettings.WashoutSettings.WashoutSettingsChanged += (s, e) => RaiseSettingsChanged();
            }
        }

        public ChildOuputSettingsStore ChildOuputSettingsStore { get; }

        /// <summary>
        /// Json.NET ShouldSerialize convention: the store is written only when it holds at least
        /// one child output setting.
        /// </summary>
        public bool ShouldSerializeChildOuputSettingsStore()
        {
            return ChildOuputSettingsStore.ChildOutputSettings.Count > 0;
        }

        [JsonIgnore]
        public bool AllChildOutputsDisabled
        {
            get { return allChildOutputsDisabled; }
            private set
            {
                if (allChildOutputsDisabled == value) return;
                allChildOutputsDisabled = value;
                NotifyPropertyChanged(nameof(AllChildOutputsDisabled));
            }
        }

        /// <summary>
        /// Raises the settings changed event.
        /// </summary>
        public void RaiseSettingsChanged()
        {
            // Subscribers are notified first, then the effect, if any, reapplies the settings.
            OnSettingsChanged?.Invoke(this, EventArgs.Empty);
            Effect?.ApplySettings();
        }

        /// <summary>
        /// Unlike NotifyPropertyChanged, this lets the caller choose the sender.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns all filters exposed to the UI; sub-classes may override it.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<ActivableFilterItem> AvailableFilters
        {
            // An iterator that builds new ActivableFilterItem objects on every enumeration.
            // HasFilters stops at the first item found.
            get
            {
                var washOut = this as IWashoutEffectSettings;
                if (washOut != null) yield return new ActivableFilterItem() { Filter = washOut.WashoutSettings, Name = "Washout (Return to center)" };

                var acceleration = this as IAccelerationEffectSettings;
                if (acceleration != null) yield return new ActivableFilterItem() { Filter = acceleration.AccelerationFilter, Name = "Noise filter" };

                var correctionCurve = this as ICorrectionCurve;
                if (correctionCurve != null) yield return new ActivableFilterItem() { Filter = correctionCurve.CorrectionCurve, Name = "Response curve (alter effect linearity)" };
            }
        }

        [JsonIgnore]
        public bool HasFilters => AvailableFilters.Any();

        #region Deserialization meta

        /// <summary>
        /// Standard serialization callbacks, which Json.NET honours. IsDeserializing is true from
        /// before members are populated until after, and the virtual hooks let subclasses act at
        /// each point.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
            Deserializing();
        }

        protected virtual void Deserializing() { }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            Deserialized();
        }

        protected virtual void Deserialized() { }

        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            Serializing();
        }

        protected virtual void Serializing() { }

        #endregion
        #region IMotionEffectSettings

        public event EventHandler OnSettingsChanged;
        public event EventHandler IsIsolatedChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public IMotionEffect Effect
        {
            get { return effect; }
            set
            {
                // Reassigning the same effect does nothing. The isolation and mute notifications
                // are raised because those getters read from the effect, so their values change
                // with it.
                if (Equals(effect, value)) return;
                effect = value;
                NotifyPropertyChanged(nameof(IsIsolated));
                NotifyPropertyChanged(nameof(IsMutedByIsolatedEffect));
                NotifyPropertyChanged(nameof(IsMutedOrIsolated));
                NotifyPropertyChanged(nameof(Effect));
            }
        }

        private double gain = 100;
        private bool allChildOutputsDisabled;

        public double Gain
        {
            get { return gain; }
            set
            {
                if (gain == value) return;
                gain = value;
                NotifyPropertyChanged(nameof(Gain));
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                // Runs before the IsEnabled notification, so when the effect is disabled,
                // isolation is cleared and announced first.
                OnIsEnabledChanged();
                NotifyPropertyChanged(nameof(IsEnabled));

            }
        }

        [JsonIgnore]
        public bool IsIsolated
        {
            // The value lives on Effect. With no effect the getter reads false, and setting true
            // only raises the notification.
            get { return Effect?.IsIsolated ?? false; }
            set
            {
                if (IsIsolated == value) return;
                if (Effect != null) Effect.IsIsolated = value;
                NotifyPropertyChanged(nameof(IsIsolated));
            }
        }

        [JsonIgnore]
        public bool IsMutedByIsolatedEffect
        {
            get { return Effect?.IsMutedByIsolatedEffect ?? false; }
            set
            {
                if (IsMutedByIsolatedEffect == value) return;
                if (Effect != null) Effect.IsMutedByIsolatedEffect = value;
                NotifyPropertyChanged(nameof(IsMutedOrIsolated));
                NotifyPropertyChanged(nameof(IsMutedByIsolatedEffect));
            }
        }

        [JsonIgnore]
        public bool IsMutedOrIsolated => IsMutedByIsolatedEffect;

        [JsonIgnore]
        public string PresetName
        {
            get { return presetName; }
            internal set
            {
                // Ordinal comparison, so names that differ only in case count as different.
                if (string.Equals(presetName, value, StringComparison.Ordinal)) return;
                presetName = value;
                NotifyPropertyChanged(nameof(PresetName));
            }
        }

        [JsonIgnore]
        protected bool IsDeserializing
        {
            get { return isDeserializing; }
            private set
            {
                if (isDeserializing == value) return;
                isDeserializing = value;
                NotifyPropertyChanged(nameof(IsDeserializing));
            }
        }

        public virtual MotionEffectSettingsBase GetRunningCopy()
        {
            // JSON clone of the concrete type, which runs the constructor again and so wires fresh
            // subscriptions. JsonIgnore members are not copied.
            var newItem = (MotionEffectSettingsBase)JsonExtensions.JsonCloneSimpleSameType(this, GetType());
            // The clone has no Effect yet, so these two setters only raise notifications. The
            // values the copy reports afterwards come from the Effect assigned next, which the
            // copy and the original share.
            newItem.IsMutedByIsolatedEffect = IsMutedByIsolatedEffect;
            newItem.IsIsolated = IsIsolated;
            newItem.Effect = Effect;
            newItem.PresetName = PresetName;
            return newItem;
        }

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Called when the user toggles the Enabled state
        /// </summary>
        private void OnIsEnabledChanged()
        {
            // if we disable the effect, remember to disable Isolation
            if (!IsEnabled) IsIsolated = false;
        }

        /// <summary>
        /// Resubscribes every child setting. Removing the handler before adding it keeps it
        /// attached once, even for items that were already subscribed.
        /// </summary>
        private void ChildSettings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Keep track of the changed
            foreach (var childOutputSetting in ChildOuputSettingsStore.ChildOutputSettings)
            {
                childOutputSetting.PropertyChanged -= Value_PropertyChanged;
                childOutputSetting.PropertyChanged += Value_PropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on a child output setting counts as a settings change.
        /// </summary>
        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseSettingsChanged();
        }
    }
}
