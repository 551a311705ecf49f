/*
 * Fans calls out to a motion device's two optional geometries, primary and secondary, so callers
 * can treat them as one unit. The device is the only state held. Geometries are read from and
 * written to its Geometry and SecondaryGeometry properties on every call, so a SetGeometry swap is
 * seen at once by every other method. Per-frame updates pair both results into one composite, and
 * a missing geometry is replaced by a passthrough of its input state. Bulk operations go through
 * ForAll or the iterators, which visit primary before secondary and skip an absent slot.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Simhub.Plugins.Motion.Settings
{
    public class GeometryAggregator
    {
        public MotionDevice Device { get; }
        public GeometryAggregator(MotionDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// Runs each geometry with its own slice of the grouped state, but with a shared context
        /// and input sample. When a geometry is unset or returns null, a blank result carrying the
        /// incoming state stands in, so the composite always holds two non-null results.
        /// </summary>
        public CompositeGeometryResult UpdateCore(ITimeData timeData, GroupedMotionState state, IMotionInputData currentMotionInputData)
        {
            GeometryResult result = Device.Geometry?.UpdateCore(timeData, state.PrimaryState, currentMotionInputData, state.MotionStateContext);
            if (result == null)
            {
                result = new GeometryResult();
                result.MotionState = state.PrimaryState;
            }


            GeometryResult result2 = Device.SecondaryGeometry?.UpdateCore(timeData, state.SecondaryState, currentMotionInputData, state.MotionStateContext);
            if (result2 == null)
            {
                result2 = new GeometryResult();
                result2.MotionState = state.SecondaryState;
            }
            return new CompositeGeometryResult(result, result2);
        }

        /// <summary>
        /// Always returns both keys. A missing geometry yields empty capabilities rather than being
        /// left out, so callers can index either target without checking first.
        /// </summary>
        public  Dictionary<MotionTarget, AxisCapabilities> GetAllAxisCapabilities()
        {
            var result = new Dictionary<MotionTarget, AxisCapabilities>();

            result[MotionTarget.Primary] = GetGeometry(MotionTarget.Primary)?.GetAllAxisCapabilities() ?? new AxisCapabilities(new Dictionary<MotionAxis, double>());
            result[MotionTarget.Secondary] = GetGeometry(MotionTarget.Secondary)?.GetAllAxisCapabilities() ?? new AxisCapabilities(new Dictionary<MotionAxis, double>());
            return result;
        }

        /// <summary>
        /// Any target other than Primary maps to the secondary slot, not just Secondary itself. The
        /// result may be null.
        /// </summary>
        public ICompositeGeometry GetGeometry(MotionTarget motionTarget)
        {
            if(motionTarget == MotionTarget.Primary)
                return Device.Geometry;
            return Device.SecondaryGeometry;
        }

        public IEnumerable<(MotionTarget, ICompositeGeometry)> GetGeometries()
        {
            if (Device.Geometry != null)
                yield return (MotionTarget.Primary, Device.Geometry);

            if (Device.SecondaryGeometry != null)
                yield return (MotionTarget.Secondary, Device.SecondaryGeometry);
        }

        public IEnumerable<MotionAxis> GetInputMotionAxis(MotionTarget motionTarget, bool includeConversions = true, bool includeDirects = true)
        {
            var geometry = GetGeometry(motionTarget);
            return geometry?.GetInputMotionAxis(includeConversions, includeDirects)?? Enumerable.Empty<MotionAxis>();
        }

        /// <summary>
        /// An absent geometry counts as ready. The secondary is only asked once the primary reports
        /// ready, and both must agree for true.
        /// </summary>
        public bool IsReadyForPark(GroupedMotionState finalState)
        {
            if (Device.Geometry?.IsReadyForPark(finalState.PrimaryState, finalState.MotionStateContext) ?? true)
                if (Device.SecondaryGeometry?.IsReadyForPark(finalState.SecondaryState, finalState.MotionStateContext) ?? true)
                    return true;
            return false;
        }

        public void ResetOverflowHitCounters()
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.ResetOverflowHitCounters();
            });
        }

        internal void ResetStatesBeforeStarting()
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.ResetStatesBeforeStarting();
            });
        }

        /// <summary>
        /// Stamps each present geometry with the device and the slot it sits in, so a geometry
        /// knows which target it serves. A geometry placed later with SetGeometry only gets these
        /// values when this runs again.
        /// </summary>
        internal void SetMotionDevice(MotionDevice motionDevice)
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.MotionDevice = motionDevice;
                geometry.MotionTarget = sourcetarget;
            });
        }

        internal void UpdateUIData()
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.UpdateUIData();
            });
        }

        internal void ResetSetupWarnings()
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.ResetSetupWarnings();
            });
        }

        /// <summary>
        /// Calls the action on the primary, then the secondary, skipping either when unset. The
        /// other bulk methods here are built on it.
        /// </summary>
        public void ForAll(Action<MotionTarget, ICompositeGeometry> action)
        {
            if (Device.Geometry != null)
                action(MotionTarget.Primary, Device.Geometry);

            if (Device.SecondaryGeometry != null)
                action(MotionTarget.Secondary, Device.SecondaryGeometry);

        }

        /// <summary>
        /// Target values other than Primary and Secondary are ignored here, whereas GetGeometry
        /// sends them to the secondary slot. Passing null clears the slot.
        /// </summary>
        public void SetGeometry(MotionTarget target, ICompositeGeometry compositeGeometry)
        {
            if (target == MotionTarget.Primary)
                Device.Geometry = compositeGeometry;
            else if (target == MotionTarget.Secondary)
                Device.SecondaryGeometry = compositeGeometry;
        }

        internal void ApplySettings()
        {
            ForAll((sourcetarget, geometry) =>
            {
                geometry.ApplySettings();
            });
        }

        /// <summary>
        /// Lists every output role of the primary geometry, then the secondary's, each tagged with
        /// the target it came from.
        /// </summary>
        internal IEnumerable<(MotionTarget, ActuatorRole)> GetOutputAxis()
        {
            if (Device.Geometry != null)
            {
                foreach (var role in Device.Geometry.GetOutputAxis())
                    yield return (MotionTarget.Primary, role);
            }
            if (Device.SecondaryGeometry != null)
            {
                foreach (var role in Device.SecondaryGeometry.GetOutputAxis())
                    yield return (MotionTarget.Secondary, role);
            }
        }

        internal void ResetItem(IMotionGeometryItem item)
        {
            ForAll((target, geometry) => 
            {
                if (geometry != null)
                    geometry.ResetItem(item);
            });
        }
    }
}
