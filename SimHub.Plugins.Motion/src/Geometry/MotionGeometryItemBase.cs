/*
 * Serves as the shared base for motion geometries, each paired with a TSettings object that the
 * constructor creates and links back to the geometry. The edited Settings stay apart from
 * RunningSettings, a JSON clone that GetRunningSettings makes lazily on the first UpdateCore call
 * after the clone is cleared. ApplySettings clears that clone, so edits reach the update loop only
 * after ApplySettings and the next update. Derived classes supply the per-cycle Update, axis lists
 * and limits. They may also override virtual hooks whose defaults here do nothing or return fixed
 * values.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.SettingsBuilderModule;
using TaltaZa;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Geometry;

/// <summary>
/// With opt-in serialization, only members marked JsonProperty are written: Settings, TypeName and
/// ReviewManager.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public abstract class MotionGeometryItemBase<TSettings> : INotifyPropertyChanged, IMotionGeometrySettingsItem<TSettings>, IMotionGeometryItem, IDisposable, IAbstractSerialize
    where TSettings : GeometrySettingsBase
{
    #region PROPERTIES
    [JsonProperty]
    public virtual TSettings Settings { get; }
    [JsonProperty]
    public string TypeName => GetType().Name;
    [JsonProperty]
    public ReviewManager ReviewManager { get; } = new ReviewManager();

    [JsonIgnore]
    public virtual Control MCSettingsControl => null;

    [JsonIgnore]
    public virtual SixDofsMotionCompensationSettings MotionCompensationSettings { get; }

    [JsonIgnore]
    public virtual Control SettingsControl => null;

    [JsonIgnore]
    public virtual Control DisplaySettingsControl => new ScrollViewer
    {
        Content = SettingsControl
    };
    #endregion

    protected MotionGeometryItemBase()
    {
        // Requires TSettings to have a public parameterless constructor, since it is created
        // through Activator.
        Settings = Activator.CreateInstance<TSettings>();
        Settings.Geometry = this;
        Settings.InitDefaults();
        // Any property change on the settings object is reported as a SettingsResume change,
        // whichever setting changed.
        Settings.PropertyChanged += (s, e) =>
        {
            RaisePropertyChanged(this, nameof(SettingsResume));
        };
    }
    public abstract bool IsPrimaryGeometry { get; }
    [JsonIgnore]
    public abstract string Name { get; }
    [JsonIgnore]
    public abstract string PreviewIcon { get; }
    [JsonIgnore]
    public abstract string SettingsResume { get; }
    public GeometrySettingsBase SettingsBase => Settings;
    [JsonIgnore]
    public virtual string GeometryComment { get; }

    [JsonIgnore]
    public TSettings RunningSettings
    {
        get => _runningSettings;
        set
        {
            // The equality check skips the notification when the same value is assigned again,
            // including null over null.
            if (Equals(_runningSettings, value))
            {
                return;
            }

            _runningSettings = value;
            RaisePropertyChanged(this, nameof(RunningSettings));
        }
    }

    [JsonIgnore]
    public MotionTarget MotionTarget
    {
        get => _motionTarget;
        set
        {
            if (_motionTarget == value)
            {
                return;
            }

            _motionTarget = value;
            RaisePropertyChanged(this, nameof(MotionTarget));
        }
    }

    protected TSettings GetRunningSettings(ITimeData timeData)
    {
        var runningSettings = RunningSettings;
        // Null means no snapshot exists yet or ApplySettings cleared it. The clone is stored
        // before OnRunningSettingsUpdated runs, so the hook already sees it as RunningSettings.
        if (runningSettings == null)
        {
            runningSettings = Settings.JsonCloneSimple<TSettings>();
            RunningSettings = runningSettings;
            OnRunningSettingsUpdated(RunningSettings, timeData);
        }

        return runningSettings;
    }

    /// <summary>
    /// Runs once per new snapshot, right after cloning and before the Update call that uses it.
    /// </summary>
    public virtual void OnRunningSettingsUpdated(TSettings runningSettings, ITimeData timeData)
    {

    }

    private TSettings _runningSettings;
    private MotionTarget _motionTarget;

    public abstract GeometryResult Update(ITimeData timeData, IMotionState state, TSettings currentSettings, IMotionInputData currentMotionInputData,
        MotionStateContext motionStateContext);

    public abstract IEnumerable<ActuatorRole> GetOutputAxis();
    public abstract IEnumerable<SimHub.Plugins.Motion.Models.MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true);
    public abstract void ResetSetupWarnings();
    [JsonIgnore]
    public MotionDevice MotionDevice
    {
        get => _motionDevice;
        set
        {
            if (Equals(_motionDevice, value))
            {
                return;
            }

            _motionDevice = value;
            RaisePropertyChanged(this, nameof(MotionDevice));
        }
    }

    private MotionDevice _motionDevice;
    #region NOTIFY_PROPERTY_CHANGED

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    // Virtual method to be called when property values change
    protected virtual void RaisePropertyChanged(object source, string propertyName)
    {
        PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
    }

    public virtual void ApplySettings()
    {
        // Clearing the snapshot makes the next UpdateCore clone Settings again and call
        // OnRunningSettingsUpdated.
        RunningSettings = null; //Feedback to running settings initialization on next update cycle
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Update always receives the running snapshot and never Settings itself, so changes to
    /// Settings do not alter output until applied.
    /// </summary>
    public GeometryResult UpdateCore(ITimeData timeData, IMotionState state,
        IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var currentSettings = GetRunningSettings(timeData);
        var geometryResult = Update(timeData, state, currentSettings, currentMotionInputData, motionStateContext);
        return geometryResult;
    }

    public virtual void UpdateUIData()
    {

    }

    public abstract void ResetStatesBeforeStarting();
    public virtual void ResetOverflowHitCounters()
    {

    }

    public virtual void AfterLoading()
    {
    }

    public virtual Type GetForcedOutputType()
    {
        return null;
    }

    /// <summary>
    /// By default a controller is required, continuous yaw is neither present nor enabled, and
    /// parking may proceed at once.
    /// </summary>
    public virtual bool RequiresController()
    {
        return true;
    }

    public virtual bool IsContinuousYawEnabled()
    {
        return false;
    }

    public virtual bool HasContinuousYaw()
    {
        return false;
    }

    public virtual bool IsReadyForPark(MotionState finalState, MotionStateContext motionStateContext)
    {
        return true;
    }

    public abstract double? GetMotionAxisMaxValue(MotionAxis motionAxis);

    /// <summary>
    /// Mirrors the maximum around zero: a maximum of 15 gives a minimum of -15, and no maximum
    /// gives no minimum.
    /// </summary>
    public virtual double? GetMotionAxisMinValue(MotionAxis motionAxis)
    {
        var mxVal = GetMotionAxisMaxValue(motionAxis);
        if (mxVal.HasValue)
        {
            return -mxVal.Value;
        }

        return null;
    }
}
