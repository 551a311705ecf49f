/*
 * Contract for a motion output. It covers the lifecycle (Init, Start, Stop, RearmAfterFailure),
 * per-update calls that take a CompositeGeometryResult, configuration validation and errors,
 * serial port reservation, axis mapping and naming. It is persisted as JSON with opt-in members
 * through AbstractConverterAllowNull. OutputConnectionState lists four connection outcomes, and
 * ImportType lists three origins for an output.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Contracts;

public enum OutputConnectionState
{
    Disconnected,
    Connected,
    NotFound,
    Failure,
}

public enum ImportType
{
    Factory,
    Imported,
    Preset
}

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AbstractConverterAllowNull<IMotionOutput>))]
public interface IMotionOutput : IDisposable, IAbstractSerialize
{
    /// <summary>
    /// Reserved ports are returned as strings. RaiseReservedSerialPortsChanged is a public method
    /// paired by name with the event, because C# lets only the declaring type raise an event.
    /// </summary>
    IEnumerable<string> GetReservedSerialPorts();

    event EventHandler OnReservedSerialPortsChanged;

    void RaiseReservedSerialPortsChanged();

    string MappingResume { get; }

    bool IsConfigurationValid { get; }

    [JsonProperty]
    ReviewManager ReviewManager { get; }

    bool IsStarted { get; }

    string DisplayName { get; }

    ImportType ImportType { get; set; }

    event EventHandler AxisMappingChanged;

    IEnumerable<string> GetOutputConfigurationErrors(bool ignoreAxisAssignment);

    string Name { get; }

    string Comments { get; set; }

    string PreviewIcon { get; }

    bool IsConnected { get; }

    bool IsFailed { get; }

    void Init();

    void Stop();

    /// <summary>
    /// isAssignationMode defaults to false, so a plain Start() passes false.
    /// </summary>
    void Start(bool isAssignationMode = false);

    /// <summary>
    /// Serialized through JsonProperty and settable from outside.
    /// </summary>
    [JsonProperty]
    Guid OutputId { get; set; }

    Control SettingsControl { get; }

    OutputSettingsBase SettingsBase { get; }

    void Update(CompositeGeometryResult geometryResult);

    void UpdateUIData();

    void ApplySettings();

    void RearmAfterFailure();

    void ResetSetupWarnings();

    /// <summary>
    /// Takes the same CompositeGeometryResult that Update takes.
    /// </summary>
    void KeepAlive(CompositeGeometryResult geometryResult);
    bool IsSafetyStopped();
    bool IsReadyForLiveMotionData();
    void LoadDefaultSettings();

    bool CanResetSettings { get; }

    void DataUpdate(PluginManager pluginManager, GameReaderCommon.GameData data);
    /// <summary>
    /// Returns tuples pairing each configured MotionTarget with its ActuatorRole.
    /// </summary>
    IEnumerable<(MotionTarget MotionTarget, ActuatorRole Role)> GetConfiguredAxis();
    void AfterSaving();
    void AfterLoading();
    void CloseChildViews();
    void ResetId();
    void TryLoadDefaultMapping(IEnumerable<ActuatorRole> enumerable, ICompositeGeometry newGeometry);
    IEnumerable<Control> GetHeaderControls();
    OutputConnectionState ConnectionState { get; set; }
    MotionDevice MotionDevice { get; set; }
    string LastErrorMessage { get; set; }

    #region Toolbar items
    bool IsPrimary { get; }

    /// <summary>
    /// IsAggregated and ParentOutput are excluded by JsonIgnore, so JSON does not carry them.
    /// </summary>
    [JsonIgnore]
    bool IsAggregated { get; set; }

    [JsonIgnore]
    IMotionOutput ParentOutput { get; set; }

    string SecondaryName { get; }
    string CustomName { get; set; }

    string CustomNamePattern { get; set; }

    bool ShowOriginalName { get; set; }

    bool CanBeSwitched { get; }
    #endregion

    int RefreshRateMs { get; }

    string CompleteName { get; }

    [JsonProperty]
    string AutomaticOrigin { get; set; }
}
