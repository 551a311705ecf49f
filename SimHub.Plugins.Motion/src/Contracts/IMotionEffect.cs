/*
 * Contract for a motion effect. It turns geometry, input data and axis capabilities into a list of
 * MotionEffectComponent, and it also carries settings, presets, UI text and controls, game and
 * platform availability, and parent and child linking. Json.NET serializes it with opt-in members
 * through AbstractConverterAllowNull. Besides INotifyPropertyChanged it declares its own events
 * for settings, running settings, isolation, linking and platform availability.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Contracts
{
    [JsonConverter(typeof(AbstractConverterAllowNull<IMotionEffect>))]
    [JsonObject(MemberSerialization.OptIn)]
    public interface IMotionEffect : IAbstractSerialize, INotifyPropertyChanged
    {
        MotionEffectFilteredCollection LogicalCollection { get; set; }

        MotionTarget MotionTarget { get; }

        /// <summary>
        /// Takes a double kindGain on top of the geometry, input data and capabilities, and returns
        /// the components as a list.
        /// </summary>
        IList<MotionEffectComponent> GetMotionState(IMotionGeometry geometry, IMotionInputData data, AxisCapabilities axisCapabilities, double kindGain);

        MotionEffectSettingsBase SettingsBase { get; }

        MotionEffectState EffectState { get; }

        void UpdateUIData(TimeData timeData);

        bool ShowMotionTargetIndicator { get; }

        void ApplySettings();

        void ResetStates();

        Control SettingsControl { get; }

        string Icon { get; }

        string AxisIcon { get; }

        string Name { get; }
        string AxisNamePrefix { get; }

        string DisplayName { get; }

        string CompleteName { get; }

        string InformationText { get; }

        MotionCategory MotionCategory { get; }

        string Description { get; }

        bool CanSmooth { get; }

        string RangeLabel { get; }

        string SmoothingLabel { get; }

        string WashoutLabel { get; }

        bool ShowFilterSection { get; }
        MotionEffectsProfile ParentProfile { get; set; }
        bool CanOverridePresetSettings { get; }

        bool OverridePresetSettings { get; set; }

        ProfilePreset ActivePreset { get; set; }

        bool AvailableOnCurrentGame { get; }
        SupportedGameManager CurrentGame { get; set; }
        bool IsAvailableOnCurrentPlatform { get; }
        event EventHandler IsAvailableOnCurrentPlatformChanged;
        bool IsSimulation { get; set; }
        bool IsExpanded { get; set; }
        bool ChildExpanded { get; set; }

        /// <summary>
        /// Unlike GetMotionState, it takes no gain. Instead it takes an Action named beforeScaling,
        /// which receives the components as an IEnumerable.
        /// </summary>
        IList<MotionEffectComponent> GetComponents(IMotionGeometry geometry, 
            IMotionInputData data, AxisCapabilities axisCapabilities, 
            Action<IEnumerable<MotionEffectComponent>> beforeScaling);
        event EventHandler SettingsChanged;

        void ClearPresetSettings(string presetCode);

        /// <summary>
        /// Preset settings come back keyed by string, the same type as the presetCode that
        /// ClearPresetSettings takes.
        /// </summary>
        Dictionary<string, SettingsPreset> GetPresetSettings();

        void UpdateAvailability(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities);

        void UpdateCurrentPlatform(MotionDevice motionDevice);

        void ResetSettings();

        void CopyPreset(ProfilePreset source, ProfilePreset destination);

        void LoadDefaultSettings(GameReaderCommon.GameFamily targetGameFamily);

        /// <summary>
        /// Unlike LoadDefaultSettings, the game family is optional here; leaving it out passes
        /// null.
        /// </summary>
        void SaveAsDefaults(GameReaderCommon.GameFamily? gameFamily = null);

        void Init();

        #region MC Compat
        /// <summary>
        /// JsonIgnore keeps this instance id out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        Guid EffectInstanceId { get; }

        bool SyncWithParentEffect { get; set; }

        bool CanBeLinkedToParentEffect { get; }

        bool IsLinkedToParentEffect { get; }

        bool IsLinkedToSameFamilyParentEffect { get; }
        bool IsLinkedToDifferedFamilyParentEffect { get; }
        bool IsSecondaryPlatformEffect { get; }

        IMotionEffect ParentEffect { get; }

        void AddChildEffect(IMotionEffect child);
        void RemoveChildEffect(IMotionEffect child);
        event EventHandler RunningSettingsChanged;
        /// <summary>
        /// ParentEffect has only a getter on this contract, so SetParentEffect is the only way to
        /// change it through the interface.
        /// </summary>
        void SetParentEffect(IMotionEffect parent);
        Type GetSyncParentEffectType();
        void UpdateSuspended();

        bool HasSettingsChanged();

        /// <summary>
        /// Returns a HashSet, so each MotionAxis appears at most once.
        /// </summary>
        HashSet<MotionAxis> GetLastGeneratedAxis();

        bool IsIsolated { get; set; }
        bool IsMutedByIsolatedEffect { get; set; }
        event EventHandler IsIsolatedChanged;

        /// <summary>
        /// ObservableCollection raises collection-changed notifications when children are added to
        /// it or removed from it.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<IMotionEffect> ChildEffects { get; }
        IList<ChildOutput> ChildOutputs { get; }
        bool AllChildOutputsDisabled { get; }

        event EventHandler IsLinkedToParentEffectChanged;
        #endregion
    }
}
