/*
 * Base contract for every geometry item; it is disposable and serialized with opt-in members
 * through AbstractConverterAllowNull. In UpdateCore an item takes frame timing, a motion state,
 * input data and a context, and returns a GeometryResult. Around that it offers lifecycle resets,
 * settings controls, motion compensation settings, input and output axis listings, and a park
 * readiness check.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AbstractConverterAllowNull<IMotionGeometryItem>))]
public interface IMotionGeometryItem : IDisposable, IAbstractSerialize
{
    bool IsContinuousYawEnabled();
    bool HasContinuousYaw();
    void AfterLoading();

    MotionTarget MotionTarget { get; set; }

    Type GetForcedOutputType();

    ReviewManager ReviewManager { get; }

    Control SettingsControl { get; }

    Control MCSettingsControl { get; }

    SixDofsMotionCompensationSettings MotionCompensationSettings { get; }

    GeometrySettingsBase SettingsBase { get; }

    /// <summary>
    /// Both flags default to true, so a call with no arguments passes true for each.
    /// </summary>
    IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true);

    IEnumerable<ActuatorRole> GetOutputAxis();

    GeometryResult UpdateCore(ITimeData timeData, IMotionState state, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext);

    void UpdateUIData();
    void ResetSetupWarnings();
    void ResetStatesBeforeStarting();
    void ResetOverflowHitCounters();

    /// <summary>
    /// JsonIgnore keeps MotionDevice out of serialized JSON.
    /// </summary>
    [JsonIgnore]
    MotionDevice MotionDevice { get; set; }
    void ApplySettings();

    /// <summary>
    /// Takes a concrete MotionState, not the IMotionState interface that UpdateCore takes.
    /// </summary>
    bool IsReadyForPark(MotionState finalState, MotionStateContext motionStateContext);

    string Name { get; }

    string GeometryComment { get; }

    string SettingsResume { get; }

    string PreviewIcon { get; }

    bool IsPrimaryGeometry { get; }

    /// <summary>
    /// Returns a nullable double, so null is a possible answer for an axis, and callers must handle
    /// it.
    /// </summary>
    double? GetMotionAxisMaxValue(MotionAxis motionAxis);
    double? GetMotionAxisMinValue(MotionAxis motionAxis);

    bool RequiresController();
}
