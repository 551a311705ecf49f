/*
 * Abstract base for ShakeIt effects containers: it owns a set of effects, turns game telemetry
 * into per-effect outputs each frame, and carries gain, mute, enable, description and output
 * settings that Json.NET saves through ShouldSerialize methods. `ProcessEffects` computes each
 * effect's 0–100 output and records its peak in `MaxOutput`; `UpdateEffectsPreview` then publishes
 * that peak and resets it. `Effects` resolves the active list from `EffectsAggregates` by
 * `AggregationMode`, or from the cached `AvailableEffects`, and `OnEffectsChanged` drops that
 * resolved list. Effective gain, enable and mute combine this container with its `GroupContainer`
 * ancestors set through `SetParent`.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using PropertyChanged;
using TaltaZa.Extensions;
using WelraLix;
using TaltaZa;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

/// <summary>
/// Base class for effects containers.
/// </summary>
[JsonConverter(typeof(EffectsContainerJsonConverter))]
[AddINotifyPropertyChangedInterface]
public abstract class EffectsContainerBase : EditableBase , IPlacementProvider, IDynamicActionContainer
{
    /// <summary>
    /// Backing field for `CachedAvailableEffects`; this class fills it on first read and never
    /// clears it, so later changes to what `AvailableEffects` yields are not seen through that
    /// property.
    /// </summary>
    protected IList<EffectBase> _availableEffectsCache;

    /// <summary>
    /// List of all available effects.
    /// </summary>
    [JsonIgnore]
    protected abstract IEnumerable<EffectBase> AvailableEffects { get; }

    /// <summary>
    /// Filter applied to the effect.
    /// </summary>
    [JsonProperty(Order = 9998)]
    public abstract FilterBase Filter { get; }

    /// <summary>
    /// Sets default values accordingly to the selected mode.
    /// </summary>
    /// <param name="mode">The mode.</param>
    public abstract void SetDefaults(OutputMode mode);

    /// <summary>
    /// Gets a value indicating whether what the actions reset button should reset this effect.
    /// </summary>
    [JsonIgnore]
    public virtual bool CanReset => this is not GroupContainer;

    /// <summary>
    /// Enumerates `AvailableEffects` once and keeps the list, so `Effects` can hand out an
    /// indexable list that stays the same across frames.
    /// </summary>
    protected IList<EffectBase> CachedAvailableEffects => _availableEffectsCache ??= AvailableEffects.ToList();

    /// <summary>
    /// Gets a value indicating whether the frequencies are forced.
    /// </summary>
    [JsonIgnore]
    public virtual bool AreFrequenciesForced => false;

    /// <summary>
    /// Json.NET ShouldSerialize convention: `SettingsStore` is written only when it holds at least
    /// one setting.
    /// </summary>
    public bool ShouldSerializeSettingsStore()
    {
        return SettingsStore.Settings.Any();
    }

    public AbstractSettingsStore SettingsStore { get; } = new();

    /// <summary>
    /// Gets the effect channel mapping control.
    /// </summary>
    [JsonIgnore]
    public Control EffectChannelMappingControl => ParentProfile.Settings.OutputManager.GetEmbeddedSettingsControlFor(this);

    /// <summary>
    /// Like the mapping control above, these read through `ParentProfile.Settings.OutputManager` on
    /// every access, so they need `SetProfile` to have set the profile first.
    /// </summary>
    [JsonIgnore]
    public Control EffectChannelMappingTitleControl => ParentProfile.Settings.OutputManager.GetEmbeddedSettingsTitleControlFor(this);

    [JsonIgnore]
    public FrequencyRange HardwareFrequencyRange => ParentProfile.Settings.OutputManager.HardwareFrequencyRange(this);

    /// <summary>
    /// `ContainerType` records the concrete type name and is serialized first (Order -9999); the
    /// dynamic actions are built here because their properties are get-only.
    /// </summary>
    public EffectsContainerBase()
    {
        ContainerType = GetType().Name;

        // The three delegates set, clear and flip `IsMuted`; `UpdateControlStatus` and
        // `SendMuteStatusMessage` are handed in as callbacks for the action.
        ToggleMute = new DynamicButtonAction("ToggleMute",
            (p, s) => IsMuted = true,
            (p, s) => IsMuted = false,
            (p, s) => IsMuted = !IsMuted,
            UpdateControlStatus, SendMuteStatusMessage, false, PressType.ShortAndLongPress, false);

        // Any gain step unmutes first, then moves `Gain` by `GainChangeStep` within 0–100: with
        // `Gain` 98 and step 5, the sum 103 is clamped to 100.
        IncrementGainAction = new DynamicButtonAction("GainIncrement",
            (p, s) =>
            {
                IsMuted = false;
                Gain = (Gain + GainChangeStep).Clamp(0, 100);
            },
            null, null, UpdateControlStatus, SendGainMessage, false, PressType.ShortAndLongPress, false);

        // Mirror of the increment: `Gain` 3 minus step 5 gives -2, clamped to 0.
        DecrementGainAction = new DynamicButtonAction("GainDecrement",
            (p, s) =>
            {
                IsMuted = false;
                Gain = (Gain - GainChangeStep).Clamp(0, 100);
            },
            null, null, UpdateControlStatus, SendGainMessage, false, PressType.ShortAndLongPress, false);

        // Reads the metadata attribute declared directly on the concrete type (inherit is false),
        // taking the first one if several exist.
        ShakeItContainerMetadataAttribute metadata = GetType()
            .GetCustomAttributes(typeof(ShakeItContainerMetadataAttribute), false)
            .Cast<ShakeItContainerMetadataAttribute>()
            .FirstOrDefault();

        // Without the attribute, the name falls back to the type name and the description to an
        // empty string.
        ContainerName = metadata?.GetTranlatableName(GetType()) ?? TranslatableString.FromConstant(GetType().Name);
        ContainerDescription = metadata?.GetTranlatableDescription(GetType()) ?? TranslatableString.FromConstant(string.Empty);

        // Deferred so `AvailableEffects` is not enumerated during construction; only this first
        // available effect decides `IsSupportedOnCurrentGame`, whatever `AggregationMode` selects.
        firstEffect = new Lazy<EffectBase>(() => AvailableEffects.FirstOrDefault());
    }

    [JsonIgnore]
    public virtual string SupportWarnInfo => null;

    /// <summary>
    /// Reuses one message object, refreshing its name and title from the current localized
    /// container name on each read.
    /// </summary>
    protected virtual EventMessage Message
    {
        get
        {
            _message.Name = ContainerName.Value;
            _message.MessageTitle = ContainerName.Value;
            return _message;
        }        
    }

    /// <summary>
    /// Shows "Muted" when muted; otherwise it falls through to the gain display.
    /// </summary>
    void SendMuteStatusMessage()
    {
        if (IsMuted)
        {
            Message.Trigger("Muted");
        }
        else
        {
            SendGainMessage();
        }
    }

    void SendGainMessage()
    {
        // The text is the truncated integer percent (`Gain` 47.6 shows "47%"), and the raw `Gain`
        // is sent with its 0–100 bounds.
        Message.Trigger($"{(int)Gain}%", Gain, 0, 100);
    }

    /// <summary>
    /// Virtual so subclasses can add actions; `UpdateControlStatus` reads this list, so actions
    /// added by overrides count toward `HasControls`.
    /// </summary>
    public virtual IEnumerable<  DynamicButtonAction> GetDynamicActions()
    {
        yield return ToggleMute;
        yield return IncrementGainAction;
        yield return DecrementGainAction;
    }

    private EventMessage _message = new PluginMessage();
    public bool IsMuted { get; set; }

    /// <summary>
    /// The muted state is saved only when muted and the profile is not set to unmute after restart;
    /// with no `ParentProfile` the `!= true` test passes and it is saved.
    /// </summary>
    public bool ShouldSerializeIsMuted()
    {
        return IsMuted && ParentProfile?.UnmuteEffectsAfterSimhubRestart != true;
    }

    /// <summary>
    /// `HasControls` becomes true as soon as any dynamic action is defined.
    /// </summary>
    protected void UpdateControlStatus()
    {
        HasControls = GetDynamicActions().Any(i => i.IsDefined());
    }

    [JsonIgnore]
    public bool HasControls { get; set; }

    public DynamicButtonAction ToggleMute { get; }
    /// <summary>
    /// Each button action is written only when it is defined.
    /// </summary>
    public bool ShouldSerializeToggleMute() { return ToggleMute.IsDefined(); }
    public DynamicButtonAction IncrementGainAction { get; }
    public bool ShouldSerializeIncrementGainAction() { return IncrementGainAction.IsDefined(); }
    public DynamicButtonAction DecrementGainAction { get; }
    public bool ShouldSerializeDecrementGainAction() { return DecrementGainAction.IsDefined(); }      

    public int GainChangeStep { get; set; } = 5;

    /// <summary>
    /// The default step of 5 is left out of the JSON.
    /// </summary>
    public bool ShouldSerializeGainChangeStep()
    {
        return GainChangeStep != 5;
    }

    /// <summary>
    /// Gets the MainEffectEditor for MainEffectsListControl
    /// </summary>
    [JsonIgnore]
    public virtual Control MainEffectEditor => new EffectEditor { EffectsContainerBase = this };

    /// <summary>
    /// Load the default settings of the effect container.
    /// </summary>
    public virtual void LoadDefaultSettings()
    {

    }

    /// <summary>
    /// Load the default settings of the selected platform.
    /// </summary>
    public void LoadDefaultPlatformSettings(ShakeItProfile shakeItProfile, ShakeItSettings shakeItSettings)
    {
        shakeItSettings?.LoadDefaultPlatformSettings(this, shakeItProfile);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public bool IsSelected { get; set; }

    /// <summary>
    /// Gets the MainListHeaderEditor for MainEffectsListControl
    /// </summary>
    [JsonIgnore]
    public virtual Control MainListHeaderEditor => new EffectListHeader { EffectsContainerBase = this };

    /// <summary>
    /// Gets a value indicating whether this  instance is running when outside games.
    /// </summary>
    [JsonIgnore]
    public virtual bool IsAllowedOutOfGame => false;

    /// <summary>
    /// Replaces `Output` with a fresh factory instance when there is none, or when its exact
    /// runtime type differs from t (a subclass of t counts as different). It returns true only when
    /// it replaced the output.
    /// </summary>
    protected bool EnsureOutputType(Type t, Func<OutputBase> factory)
    {
        if (Output == null || Output.GetType() != t)
        {
            Output = factory();
            return true;
        }

        return false;
    }

    public EffectsContainerBase Clone()
    {
        // The copy gets a new `ContainerId` so the original and the clone are not treated as the
        // same container.
        EffectsContainerBase clone = this.JsonCloneSimple();
        clone.ContainerId = Guid.NewGuid();
        return clone;
    }

    [JsonIgnore]
    public int HeaderBarPreviewWidth
    {
        get
        {
            // Bar width by effect count: one effect gives 12, four or more give 4, and zero, two
            // or three give 8.
            if (Effects.Count() == 1)
            {
                return 12;
            }

            if(Effects.Count() >= 4)
            {
                return 4;
            }
            return 8;
        }
    }

    /// <summary>
    /// Forwards idle to every effect in the currently resolved list.
    /// </summary>
    internal virtual void Idle()
    {
        foreach (EffectBase item in Effects)
        {
            item.Idle();
        }
    }

    public virtual void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback, bool parentEnabled)
    {
        // Reads `Effects` once, so the whole frame uses one list even if `OnEffectsChanged` clears
        // the cache meanwhile.
        IList<EffectBase> effects = Effects;
        int effectCount = effects.Count;

        // When disabled here or in the parent, last input and output drop to 0 and any running
        // test is cancelled; `MaxOutput` is left as it is.
        if (!IsEnabled || !parentEnabled)
        {
            for (int i = 0; i < effectCount; i++)
            {
                EffectBase currentEffect = effects[i];
                currentEffect.LastInput = 0;
                currentEffect.LastOutput = 0;
                currentEffect.TestStart = null;
            }

            return;
        }
        // The first effect's `Algorythm` is remembered; `UpdateEffectsPreview` later copies it
        // into `Algorythm`.
        LastAlgorythm = effects[0].Algorythm;

        for (int i = 0; i < effectCount; i++)
        {
            EffectBase currentEffect = effects[i];

            // An effect runs only when the game is supported, and either the container may run
            // outside games or a live session is on (running, not paused, not in menus, not
            // spectating).
            bool shouldRun = (IsAllowedOutOfGame || (data.GameRunning && !data.GamePaused && !data.GameInMenu && !data.NewData.Spectating)) && IsSupportedOnCurrentGame;

            // The sign is discarded, so -0.4 and 0.4 give the same strength.
            double value = shouldRun ? Math.Abs(currentEffect.GetEffectValue(data, calibratedFeedback, this)) : 0;

            // A suppressed effect is told to idle every frame and continues with a value of 0.
            if (!shouldRun)
            {
                currentEffect.Idle();
            }

            // `LastInput` shows the pre-filter value as a percent: 0.42 gives 42, and anything
            // above 1 shows 100.
            currentEffect.LastInput = (value.Clamp(0, 1) * 100);
            // With a filter, its output becomes the value and is also stored on the effect as the
            // post-filter value; without one, the 0–1 value is simply scaled to percent.
            if (Filter != null)
            {
                value = Filter.GetOutput(value, false);
                currentEffect.SetPostFilterValue(value);
            }
            else
            {
                value *= 100;
            }

            // `TestMode` is a one-shot request: it is turned into a start time and cleared in the
            // same frame.
            if (currentEffect.TestMode)
            {
                currentEffect.TestStart = DateTime.UtcNow;
                currentEffect.TestMode = false;
            }

            // While the test window lasts, the value is forced to 100. With the default 750 ms, a
            // test started at t gives full output until t+750 ms; after that `TestStart` is
            // cleared.
            if (currentEffect.TestStart != null)
            {
                if (currentEffect.TestStart.Value.AddMilliseconds(GetTestDuration()) > DateTime.UtcNow)
                {
                    value = 100;
                }
                else
                {
                    currentEffect.TestStart = null;
                }
            }

            // Post-processing runs after the test override, so it can still reshape a test value
            // before the final clamp.
            value = currentEffect.GetEffectPostProcess(value, data, calibratedFeedback, this);

            value = value.Clamp(0, 100);

            currentEffect.LastOutput = value;
            // The activity time is stamped only when the effect produced a nonzero output.
            if (currentEffect.LastOutput > 0)
            {
                currentEffect.LastOutputActivity = data.FrameTime;
            }

            // `MaxOutput` keeps the peak since the last `UpdateEffectsPreview`, which resets it.
            currentEffect.MaxOutput = Math.Max(currentEffect.MaxOutput, value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the effect is calibrating.
    /// </summary>
    /// <value>
    /// <c>true</c> if calibrating; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public bool Calibrating { get; set; }

    /// <summary>
    /// Gets or sets the calibration completion.
    /// </summary>
    /// <value>
    /// The calibration completion.
    /// </value>
    [JsonIgnore]
    public double CalibrationCompletion { get; set; }

    /// <summary>
    /// Gets or sets the unique id of the container.
    /// </summary>
    /// <value>
    /// The container unique identifier.
    /// </value>
    public Guid ContainerId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets the manager of the current game.
    /// </summary>
    /// <value>
    /// The current game manager.
    /// </value>
    [JsonIgnore]
    public SupportedGameManager CurrentGameManager => Configuration.Games.FirstOrDefault(i => i.Code.Equals(CurrentGame, StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Game code that `CurrentGameManager` matches case-insensitively; it is set together with the
    /// capabilities in `SetFeedbackCapabilities`.
    /// </summary>
    [JsonIgnore]
    public string CurrentGame { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is supported on current game.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is supported on current game; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public bool IsSupportedOnCurrentGame
    {
        get
        {
            // The answer is cached until `SetFeedbackCapabilities` clears it. It is false unless
            // capabilities and a first effect both exist and that effect reports support.
            if (_IsSupportedOnCurrentGame != null)
            {
                return _IsSupportedOnCurrentGame.Value;
            }

            EffectBase firstEffectValue = firstEffect.Value;
            bool value = FeedbackCapabilities != null && firstEffectValue != null && firstEffectValue.GetIsSupportedOnCurrentGame(FeedbackCapabilities);
            _IsSupportedOnCurrentGame = value;
            return value;
        }
    }

    /// <summary>
    /// Gets the no support message.
    /// </summary>
    /// <value>
    /// The no support message.
    /// </value>
    [JsonIgnore]
    public string NoSupportMessage => string.Format(SLoc.GetValue("ShakeIT_ThisEffectIsNotSupported", "This effect is not supported on {0} (The required data is not available)"), this.CurrentGameManager?.Name);

    [JsonIgnore]
    public virtual string SupportWarnMessage { get; }

    /// <summary>
    /// Clearing the cached support flag makes the next `IsSupportedOnCurrentGame` read recompute it
    /// against the new capabilities.
    /// </summary>
    public virtual void SetFeedbackCapabilities(FeedbackCapabilities feedbackCapabilities, string currentGame)
    {
        CurrentGame = currentGame;
        FeedbackCapabilities = feedbackCapabilities;
        _IsSupportedOnCurrentGame = null;
    }

    /// <summary>
    /// `Parent` is what `GetEffectiveGain`, `GetEffectiveIsEnabled` and `GetEffectiveIsMuted` climb
    /// through.
    /// </summary>
    internal void SetParent(IContainerGroup parent)
    {
        Parent = parent;
    }

    private readonly Lazy<EffectBase> firstEffect;
    private bool? _IsSupportedOnCurrentGame;

    /// <summary>
    /// Starts as a default capabilities object rather than null, until `SetFeedbackCapabilities`
    /// replaces it.
    /// </summary>
    [JsonIgnore]
    public virtual FeedbackCapabilities FeedbackCapabilities { get; protected set; }= new FeedbackCapabilities();

    [JsonIgnore]
    public ITranslatableString ContainerName { get; }
    [JsonIgnore]
    public ITranslatableString ContainerDescription { get; }

    [JsonIgnore]
    public bool EditorExpanded { get; set; }

    public void Enable() => IsEnabled = true;

    [JsonProperty(Order = -9999)]
    public string ContainerType { get; }

    /// <summary>
    /// Saved under the key Description and left out when null; this is how stock descriptions stay
    /// out of the JSON.
    /// </summary>
    [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
    private string _Description;

    [JsonIgnore]
    public string Description
    {
        // Containers that use the description as title get it raw. Others hide a value equal to
        // the stock description in either the current or the default language, and return null
        // instead.
        get
        {
            if (UseDescriptionAsTitle == true)
            {
                return _Description;
            }
            else if (_Description == ContainerDescription.GetDefaultLanguageString() || _Description == ContainerDescription.Value)
            {
                return null;
            }
            else
            {
                return _Description;
            }
        }
        set
        {
            // Ordinal equality skips redundant writes. Unless the description is used as title,
            // setting the stock text stores null, so the stock text is not saved.
            if (string.Equals(_Description, value, StringComparison.Ordinal)) return;
            
            if(UseDescriptionAsTitle == true)
            {
                _Description = value;
            }
            else if (value == ContainerDescription.Value || value == ContainerDescription.GetDefaultLanguageString())
            {
                _Description = null;
            }
            else
            {
                _Description = value;
            }
        }
    }

    [JsonIgnore]
    public virtual bool UseDescriptionAsTitle => false;

    /// <summary>
    /// Null means the first aggregation key is in effect.
    /// </summary>
    private string aggregationMode;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 9996)]
    [AlsoNotifyFor(nameof(Effects), nameof(HeaderBarPreviewWidth))]
    public string AggregationMode
    {
        // With no mode stored, the first key of `EffectsAggregates` is reported; with no
        // aggregates, the default pair's Key, null, is returned.
        get => aggregationMode ?? EffectsAggregates.FirstOrDefault().Key;
        set
        {
            // Changing the mode drops the resolved `Effects` cache through `OnEffectsChanged`;
            // `AlsoNotifyFor` also raises change notifications for `Effects` and
            // `HeaderBarPreviewWidth`.
            if (string.Equals(aggregationMode, value, StringComparison.Ordinal)) return;
            aggregationMode = value;
            OnEffectsChanged();
        }
    }

    public void NotifyExportStateChanged()
    {
        ParentProfile?.OnExportPropertyStructureChanged();
    }

    /// <summary>
    /// Guards `_cachedResolvedEffects`: reads take a lock-free fast path and fall back to the lock
    /// only when the cache is empty.
    /// </summary>
    private readonly object _effectsCacheLock = new();
    private IList<EffectBase> _cachedResolvedEffects;
    [JsonIgnore]
    public IList<EffectBase> Effects
    {
        get
        {
            var cached = _cachedResolvedEffects;
            if (cached != null) return cached;

            lock (_effectsCacheLock)
            {
                // Double-checked read: a thread that waited on the lock finds the list another
                // thread already resolved.
                if (_cachedResolvedEffects != null)
                    return _cachedResolvedEffects;

                // With aggregations allowed and present, the stored mode (or the first key when
                // unset) picks the list; an unknown mode falls through to all available effects.
                if (AllowEffectsAggregations)
                {
                    var aggregates = EffectsAggregates;
                    if (aggregates.Count > 0)
                    {
                        if (aggregates.TryGetValue(aggregationMode ?? aggregates.FirstOrDefault().Key, out var list))
                        {
                            _cachedResolvedEffects = list;
                            return list;
                        }
                    }
                }

                _cachedResolvedEffects = CachedAvailableEffects;
                return _cachedResolvedEffects;
            }
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, skipping effects that return no output.
    /// </summary>
    public void CollectEffectOutputs(List<EffectOutput> targetList)
    {
        IList<EffectBase> effects = Effects;
        int count = effects.Count;
        for (int i = 0; i < count; i++)
        {
            EffectOutput output = effects[i].GetEffectOutput(this);
            if (output != null)
                targetList.Add(output);
        }
    }

    public void OnEffectsChanged()
    {
        // The cache is cleared before any notification, so handlers reading `Effects` or
        // `GetPlacements` see the newly resolved list.
        lock (_effectsCacheLock)
        {
            _cachedResolvedEffects = null;
        }
        ParentProfile?.RefreshOutputChannels();
        // `PlacementChanged` is raised with null event args.
        PlacementChanged?.Invoke(this, null);
        NotifyExportStateChanged();
    }

    /// <summary>
    /// The mode picker is shown only when aggregation is allowed and at least one aggregate exists.
    /// </summary>
    [JsonIgnore]
    public bool ShowEffectsAggregationSelection => AllowEffectsAggregations && EffectsAggregates.Count > 0;

    protected virtual bool AllowEffectsAggregations => true;

    /// <summary>
    /// Gets or sets the gain.
    /// </summary>
    /// <value>
    /// The gain.
    /// </value>
    [JsonProperty(Order = -9997)]
    public double Gain { get; set; } = 50d;

    /// <summary>
    /// Multiplies by each `GroupContainer` ancestor's gain as a percent: an own gain of 80 under
    /// parents at 50 and 50 gives 80 × 0.5 × 0.5 = 20. The walk stops at the first parent that is
    /// not a `GroupContainer`.
    /// </summary>
    public virtual double GetEffectiveGain()
    {
        double effectiveGain = Gain;
        for (var parent = Parent as GroupContainer; parent != null; parent = parent.Parent as GroupContainer)
            effectiveGain = effectiveGain * parent.GetGain() / 100.0;
        return effectiveGain;
    }

    /// <summary>
    /// Enabled only if this container and every `GroupContainer` ancestor are enabled; the walk
    /// stops at the first disabled one.
    /// </summary>
    public bool GetEffectiveIsEnabled()
    {
        bool effectiveIsEnabled = IsEnabled;
        for (var parent = Parent as GroupContainer; parent != null && effectiveIsEnabled; parent = parent.Parent as GroupContainer)
            effectiveIsEnabled = effectiveIsEnabled && parent.IsEnabled;
        return effectiveIsEnabled;
    }

    /// <summary>
    /// Muted if this container or any `GroupContainer` ancestor is muted; the walk stops once a
    /// muted one is found.
    /// </summary>
    public bool GetEffectiveIsMuted()
    {
        bool effectiveIsMuted = IsMuted;
        for (var parent = Parent as GroupContainer; parent != null && !effectiveIsMuted; parent = parent.Parent as GroupContainer)
            effectiveIsMuted = effectiveIsMuted || parent.IsMuted;
        return effectiveIsMuted;
    }

    private bool isEnabled;
    [JsonProperty(Order = -9998)]
    public bool IsEnabled
    {
        get => isEnabled;
        // Export state is notified on every assignment, even when the value does not change.
        set
        {
            isEnabled = value;
            NotifyExportStateChanged();
        }
    }

    /// <summary>
    /// Publishes the peak since the last call: `MaxOutput` 80 and `LastOutput` 30 give a preview of
    /// 80, then `MaxOutput` resets to 0 so the next window starts fresh. Disabled or unsupported
    /// containers clear their effects instead.
    /// </summary>
    internal virtual void UpdateEffectsPreview(bool parentEnabled)
    {
        IList<EffectBase> effects = Effects;
        int effectCount = effects.Count;

        for (int i = 0; i < effectCount; i++)
        {
            EffectBase currentEffect = effects[i];
            if (IsEnabled && parentEnabled && IsSupportedOnCurrentGame)
            {
                double value = Math.Max(currentEffect.MaxOutput, currentEffect.LastOutput);
                currentEffect.MaxOutput = 0;
                currentEffect.SetLastOutput(value);
                currentEffect.PreviewOutput = value;
            }
            else
            {
                currentEffect.Clear();
                currentEffect.PreviewOutput = 0;
            }
            // Runs once per effect, so with no effects `Algorythm` is not updated.
            Algorythm = LastAlgorythm;
        }
    }

    private OutputBase output;
    [JsonProperty(Order = 9999)]
    [JsonConverter(typeof(OutputsJsonConverter))]
    public OutputBase Output
    {
        get => output;
        set
        {
            // The setter dereferences the new value to set its `Container` back-reference, so
            // `Output` must be assigned a non-null instance.
            output = value;
            output.Container = this;
        }
    }

    /// <summary>
    /// Set only through `SetProfile`; the output-manager lookups, the mute serialization check and
    /// the change notifications read it.
    /// </summary>
    private ShakeItProfile _ParentProfile;
    [JsonIgnore]
    public ShakeItProfile ParentProfile
    {
        get
        {
            return _ParentProfile;
        }
        private set
        {
            if (Equals(_ParentProfile, value)) return;
            _ParentProfile = value;
        }
    }

    /// <summary>
    /// Raises `ProfileChanged` with null args for subclasses that subscribed.
    /// </summary>
    public void OnProfileChanged()
    {
        ProfileChanged?.Invoke(this, null);
    }

    protected event EventHandler ProfileChanged;
    public event EventHandler PlacementChanged;

    /// <summary>
    /// Set only through `SetParent`.
    /// </summary>
    private IContainerGroup _Parent;
    [JsonIgnore]
    public IContainerGroup Parent
    {
        get
        {
            return _Parent;
        }
        private set
        {
            if (Equals(_Parent, value)) return;
            _Parent = value;
        }
    }

    /// <summary>
    /// Built once from `AvailableEffects` under a lock on this instance and never rebuilt here, so
    /// the aggregates reflect the effects present at first read.
    /// </summary>
    private Dictionary<string, List<EffectBase>> _effectsAggregates;
    [JsonIgnore]
    public Dictionary<string, List<EffectBase>> EffectsAggregates
    {
        get
        {
            if (_effectsAggregates == null)
            {
                lock (this)
                {
                    if (_effectsAggregates == null)
                    {
                        _effectsAggregates = EffectAggregator.GetEffectsAggregators(AvailableEffects);
                    }
                }
            }

            return _effectsAggregates;
        }
    }

    [JsonIgnore]
    public string Algorythm { get; set; }
    [JsonIgnore]
    public string LastAlgorythm { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is a group.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is group; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public virtual bool IsGroup => false;

    /// <summary>
    /// Gets a value indicating whether this instance is conditional group.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is conditional group; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public virtual bool IsConditionalGroup => false;

    /// <summary>
    /// Uses the filter's test duration when there is a filter and it returns one; otherwise 750 ms.
    /// </summary>
    public virtual double GetTestDuration()
    {
        int? duration = Filter?.GetTestDuration();
        return duration ?? 750;
    }

    /// <summary>
    /// Gets the list of placements the container expects data to be setup on.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<FFBPlacement> GetPlacements()
    {
        // One placement per resolved effect, evaluated lazily when enumerated.
        return Effects.Select(i => i.Placement);
    }

    internal void SetProfile(ShakeItProfile p)
    {
        // `ParentProfile` is set before group children are updated, so `SetChildsInfos` runs with
        // the new profile already in place.
        ParentProfile = p;
        if(this is IContainerGroup groupContainer)      
        {           

            groupContainer.SetChildsInfos();
        }
    }

    /// <summary>
    /// Requires `ParentProfile` to be set; hands this container to the output manager.
    /// </summary>
    internal void SaveDefaultOverride()
    {
        ParentProfile.Settings.OutputManager.SaveDefaultOverride(this);
    }
}
