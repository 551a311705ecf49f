/*
 * Combines one base geometry and an ordered list of extra axes into a single geometry. Most
 * members delegate to the base, and lifecycle calls are repeated on each extra axis. In an update,
 * each extra axis reworks the motion state in turn before the base geometry computes its result.
 * Each extra axis's own result is then merged into that result. The merged positions become
 * percentage states split into non-belt and belt roles. The MotionDevice and MotionTarget setters
 * push one value to the base and to every extra axis. ResetItem edits a JSON clone and installs it
 * in whichever device slot holds this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Geometry.Null;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.Styles;
using Simhub.Plugins.Motion.Settings;
using TaltaZa;
using TaltaZa.Extensions;

using Control = System.Windows.Controls.Control;

namespace SimHub.Plugins.Motion.Geometry
{
    public abstract class CompositeGeometry<TBaseGeometry> : ICompositeGeometry where TBaseGeometry : IMotionGeometry
    {
        public abstract IList<IMotionExtraAxis> ExtraAxis { get; }

        public string SettingsResume => null;
        public bool RequiresController() => false;
        public Type GetForcedOutputType() => null;

        /// <summary>
        /// Read once per closed generic type. The order of these lists sets the order of
        /// PrimaryAxisStates and BeltAxisStates in every update result.
        /// </summary>
        private static IReadOnlyList<ActuatorRole> nonBeltRoles = ActuatorOrderingSettings.GetNonBeltRoles();
        private static IReadOnlyList<ActuatorRole> beltroles = ActuatorOrderingSettings.GetBeltRoles();

        public CompositeGeometry(string variationName, string previewIcon, TBaseGeometry baseGeometry)
        {
            VariationName = variationName;
            PreviewIcon = previewIcon;
            BaseGeometryInternal = baseGeometry;
        }

        public IEnumerable<IMotionGeometryItem> DisplayGeometries
        {
            get
            {
                // A NullGeometry base is left out of the display list, but every extra axis is
                // still yielded.
                if (!(BaseGeometryInternal is NullGeometry)) yield return BaseGeometryInternal;
                foreach (var axis in ExtraAxis) yield return axis;
            }
        }

        /// <summary>
        /// Maps each input axis to its maximum, and an axis with no known maximum gets 0.
        /// GetInputMotionAxis already removes duplicates, so Add does not meet a repeated key.
        /// </summary>
        public AxisCapabilities GetAllAxisCapabilities()
        {
            var axises = GetInputMotionAxis().ToList();
            var maxValues = new Dictionary<MotionAxis, double>();
            foreach (var axis in axises)
                maxValues.Add(axis, GetMotionAxisMaxValue(axis) ?? 0);
            return new AxisCapabilities(maxValues);
        }

        /// <summary>
        /// Works on a JSON clone, so this instance is never changed. The matched item in the clone
        /// is replaced by a new default instance, which needs a public parameterless constructor.
        /// If nothing matched, the device keeps its current geometry.
        /// </summary>
        public void ResetItem(IMotionGeometryItem motionGeometryItem)
        {
            var geom = this.JsonClone();

            var reset = false;

            // Reference comparison, so only this instance's own base geometry triggers a base
            // reset.
            if (motionGeometryItem == BaseGeometry)
            {
                geom.BaseGeometryInternal = (TBaseGeometry)Activator.CreateInstance(BaseGeometryInternal.GetType());
                reset = true;
            }

            if (motionGeometryItem is IMotionExtraAxis motionExtraAxis)
            {
                // Iterates a snapshot because Replace changes the list being walked.
                foreach (var axis in geom.ExtraAxis.ToList())
                {
                    // Clone items are different objects from the originals, so an item is matched
                    // by its type and by its index in the original list. For example, the second
                    // of two extra axes of the same type resets only clone index 1.
                    if (axis.GetType() == motionGeometryItem.GetType() &&
                        geom.ExtraAxis.IndexOf(axis) == ExtraAxis.IndexOf(motionExtraAxis))
                    {
                        geom.ExtraAxis.Replace(axis, (IMotionExtraAxis)Activator.CreateInstance(axis.GetType()));
                        reset = true;
                    }
                }
            }

            if (!reset) return;

            // Both slots are checked, so a geometry that holds both primary and secondary is
            // replaced in each.
            if (MotionDevice.GetGeometry(MotionTarget.Primary) == this) MotionDevice.SetGeometry(MotionTarget.Primary, geom);
            if (MotionDevice.GetGeometry(MotionTarget.Secondary) == this) MotionDevice.SetGeometry(MotionTarget.Secondary, geom);
        }

        public bool IsPrimaryGeometry => false;

        public virtual string PrimaryGeometryName => BaseGeometryInternal?.Name;

        /// <summary>
        /// Serialized under the name "BaseGeometry", while the public BaseGeometry wrapper is
        /// JSON-ignored so the value is written once.
        /// </summary>
        [JsonProperty("BaseGeometry")]
        private TBaseGeometry BaseGeometryInternal { get; set; }

        [JsonIgnore]
        public bool CanSetCenterOfRotationOffset => BaseGeometryInternal?.CanSetCenterOfRotationOffset == true;

        [JsonIgnore]
        public bool CanSetStrokeAndHeaveOffset => BaseGeometryInternal?.CanSetStrokeAndHeaveOffset == true;


        /// <summary>
        /// The getter reads only the base geometry. The setter keeps the base and all extra axes on
        /// the same device.
        /// </summary>
        public MotionDevice MotionDevice
        {
            get => BaseGeometryInternal.MotionDevice;
            set
            {
                var baseGeometry = BaseGeometryInternal;
                baseGeometry.MotionDevice = value;

                foreach (var extraAxis in ExtraAxis) extraAxis.MotionDevice = value;
            }
        }

        [JsonIgnore]
        public MotionTarget MotionTarget
        {
            // As with MotionDevice, the getter reads only the base geometry.
            get => BaseGeometryInternal.MotionTarget;
            set
            {
                var baseGeometry = BaseGeometryInternal;
                baseGeometry.MotionTarget = value;

                foreach (var extraAxis in ExtraAxis) extraAxis.MotionTarget = value;
            }
        }

        [JsonIgnore]
        public IMotionGeometry BaseGeometry => BaseGeometryInternal;

        public string Name => BaseGeometryInternal.Name;

        public string GeometryComment => BaseGeometryInternal.GeometryComment;
        public virtual string PreviewIcon { get; }

        public GeometrySettingsBase SettingsBase => null;

        public Control MCSettingsControl => BaseGeometryInternal.MCSettingsControl;
        public SixDofsMotionCompensationSettings MotionCompensationSettings => BaseGeometryInternal.MotionCompensationSettings;

        /// <summary>
        /// Builds new controls on each read. With no extra axes it returns the base settings in a
        /// scroll viewer. Otherwise it adds one tab per item whose settings control is not null,
        /// base first, then the extra axes in list order.
        /// </summary>
        public Control SettingsControl
        {
            get
            {
                var stack = ExtraAxis.Count();
                if (stack == 0)
                {
                    return new ScrollViewer
                    {
                        Content = BaseGeometryInternal.SettingsControl
                    };

                }
                var control = new SHTabControl
                {
                    HeaderFontSize = 15,
                };

                var baseSettings = BaseGeometryInternal.SettingsControl;

                if (baseSettings != null)
                    control.Items.Add(new SHTabItem()
                    {
                        Header = BaseGeometryInternal.Name,
                        Content = new ScrollViewer { Content = baseSettings },
                    });

                foreach (var axis in ExtraAxis)
                {
                    var extraSettings = axis.SettingsControl;
                    if (extraSettings != null)
                        control.Items.Add(new SHTabItem()
                        {
                            Header = axis.Name,
                            Content = new ScrollViewer { Content = extraSettings },
                        });
                }

                return control;
            }
        }

        [JsonProperty]
        public string TypeName => GetType().Name;

        public virtual string VariationName { get; }
        public Control DisplaySettingsControl => SettingsControl;

        public void ApplySettings() => BaseGeometryInternal.ApplySettings();
        public void Dispose() => BaseGeometryInternal.Dispose();

        public IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
            => BaseGeometryInternal.GetHapticsFromCorners(hapticPattern, cornerElevation, maxInputValue, cornerDisplacementMm, clamp, alternateSourceValues);

        public HapticPattern GetIdealHapticPattern() => BaseGeometryInternal.GetIdealHapticPattern();

        /// <summary>
        /// Returns the union of base and extra-axis input axes with duplicates removed. The base
        /// axes come first.
        /// </summary>
        public IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
            => BaseGeometryInternal.GetInputMotionAxis(includeConversions, includeDirects)
                  .Concat(ExtraAxis.SelectMany(i => i.GetInputMotionAxis(includeConversions, includeDirects)))
                  .Distinct();

        public IEnumerable<ActuatorRole> GetOutputAxis()
            => BaseGeometryInternal.GetOutputAxis()
                  .Concat(ExtraAxis.SelectMany(i => i.GetOutputAxis()))
                  .Distinct();

        /// <summary>
        /// The first extra axis that returns a value wins over the base. For example, if an extra
        /// axis reports 180 for an axis the base also covers, the base's value is never consulted.
        /// The min lookup below follows the same rule.
        /// </summary>
        public double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            foreach (var axis in ExtraAxis)
            {
                var value = axis.GetMotionAxisMaxValue(motionAxis);
                if (value != null) return value;
            }

            return BaseGeometryInternal.GetMotionAxisMaxValue(motionAxis);
        }

        public double? GetMotionAxisMinValue(MotionAxis motionAxis)
        {
            foreach (var axis in ExtraAxis)
            {
                var value = axis.GetMotionAxisMinValue(motionAxis);
                if (value != null) return value;
            }

            return BaseGeometryInternal.GetMotionAxisMinValue(motionAxis);
        }


        public GeometryResult UpdateCore(ITimeData timeData, IMotionState state, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            // Premix calls are chained, so each extra axis receives the previous one's output. The
            // base geometry sees the final premixed state.
            for (int i = 0; i < ExtraAxis.Count; i++) state = ExtraAxis[i].Premix(timeData, state);

            var res = BaseGeometryInternal.UpdateCore(timeData, state, currentMotionInputData, motionStateContext);

            // Extra axes compute from the same premixed state, and each result is merged into the
            // base result in list order.
            for (int i = 0; i < ExtraAxis.Count; i++)
            {
                var mixed = ExtraAxis[i].UpdateCore(timeData, state, currentMotionInputData, motionStateContext);
                res.MergeWith(mixed);
            }

            // New lists are made on every update, so nothing from earlier frames carries over.
            res.PrimaryAxisStates = new List<PrimaryAxisState>();
            res.BeltAxisStates = new List<PrimaryAxisState>();

            for (int i = 0; i < nonBeltRoles.Count; i++)
            {
                var role = nonBeltRoles[i];
                // Roles that are missing from the result's axes are skipped, not reported.
                if (res.Axis.TryGetValue(role, out var val))
                {
                    res.PrimaryAxisStates.Add(new PrimaryAxisState
                    {
                        Role = role,
                        ValuePercent = val.Position * 50 + 50,
                    });
                }
            }

            // Belt roles also report a center percent from the unscaled centers. A role with no
            // recorded center reads 0, which shows as 50.
            for (int i = 0; i < beltroles.Count; i++)
            {
                var role = beltroles[i];
                if (res.Axis.TryGetValue(role, out var val))
                {
                    res.BeltAxisStates.Add(new PrimaryAxisState
                    {
                        Role = role,
                        ValuePercent = val.Position * 50 + 50,
                        ValueCenterPercent = res.UnscaledAxisCenter.GetValueOrDefault(role) * 50 + 50,
                    });
                }
            }

            return res;
        }

        public void UpdateUIData()
        {
            BaseGeometryInternal.UpdateUIData();

            foreach (var axis in ExtraAxis) axis.UpdateUIData();
        }

        public void ResetStatesBeforeStarting()
        {
            BaseGeometryInternal.ResetStatesBeforeStarting();
            foreach (var axis in ExtraAxis) axis.ResetStatesBeforeStarting();
        }

        public void ResetOverflowHitCounters()
        {
            BaseGeometryInternal.ResetOverflowHitCounters();
            foreach (var axis in ExtraAxis) axis.ResetOverflowHitCounters();
        }

        public void ResetSetupWarnings()
        {
            BaseGeometryInternal.ResetSetupWarnings();
            foreach (var axis in ExtraAxis) axis.ResetSetupWarnings();
        }

        public void AfterLoading()
        {
            BaseGeometryInternal.AfterLoading();
            foreach (var axis in ExtraAxis) axis.AfterLoading();
        }

        /// <summary>
        /// Ready only if the base and every extra axis report ready. The check stops at the first
        /// one that is not ready.
        /// </summary>
        public bool IsReadyForPark(MotionState finalState, MotionStateContext motionStateContext)
        {
            if (!BaseGeometryInternal.IsReadyForPark(finalState, motionStateContext)) return false;
            foreach (var axis in ExtraAxis)
            {
                if (!axis.IsReadyForPark(finalState, motionStateContext)) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when there is no base geometry.
        /// </summary>
        public Control Get3DView() => BaseGeometryInternal?.Get3DView();

        public bool HasHardwareMCReport => BaseGeometryInternal?.HasHardwareMCReport == true;

        [JsonIgnore]
        public ReviewManager ReviewManager => throw new NotImplementedException();

        /// <summary>
        /// True if the base or any extra axis reports it. HasContinuousYaw below uses the same
        /// rule.
        /// </summary>
        public virtual bool IsContinuousYawEnabled()
            => BaseGeometryInternal.IsContinuousYawEnabled()
            || ExtraAxis.Any(i => i.IsContinuousYawEnabled());

        public virtual bool HasContinuousYaw()
            => BaseGeometryInternal.HasContinuousYaw()
            || ExtraAxis.Any(i => i.HasContinuousYaw());

        public bool Has3DView => BaseGeometryInternal?.Has3DView == true;
    }

}
