/*
 * Describes a motion hardware preset loaded from JSON, with runtime-only data excluded from
 * serialization. The compatibility queries go through a lazy loader that reads the
 * MotionOutputSettings JSON at ConfigFile and caches the output axes and geometry flags. Once
 * filled, the cache is never refreshed. A config missing its geometry or output section makes the
 * loader throw; TryEnsureCompatibilityInfo returns false with that exception, while the other
 * queries let it propagate.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.MotionPresets
{
    public class MotionHardwarePreset
    {
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Comment { get; set; }
        public string ParentPreset { get; set; }
        public bool IsGenericPreset { get; set; }
        public bool DebugOnly { get; set; }
        /// <summary>
        /// Json.NET calls this by naming convention, so DebugOnly is written only when true and
        /// omitted otherwise.
        /// </summary>
        public bool ShouldSerializeDebugOnly() => DebugOnly;

        [JsonIgnore]
        public byte[] CustomPicture { get; set; }
        [JsonIgnore]
        public virtual BitmapImage Icon
        {
            // Decodes CustomPicture on every read without caching; a decode failure is logged and
            // yields null, the same as having no picture.
            get
            {
                if (CustomPicture != null)
                {
                    try
                    {
                        return CustomPicture.ByteToImage();
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error(ex);
                    }
                }
                return null;
            }
        }


        [JsonIgnore]
        public string PresetName { get; internal set; }
        [JsonIgnore]
        public string SourceFile { get; internal set; }
        [JsonIgnore]
        public string ConfigFile { get; internal set; }
        [JsonIgnore]
        public System.Collections.Generic.List<MotionProfileTemplate> ProfileTemplates { get; } = new System.Collections.Generic.List<MotionProfileTemplate>();

        /// <summary>
        /// Reads and deserializes ConfigFile anew on each call; the compatibility cache calls it
        /// once per successful load.
        /// </summary>
        internal Simhub.Plugins.Motion.Settings.MotionOutputSettings GetSettings()
        {
            return TaltaZa.JsonExtensions.FromJsonFile<Simhub.Plugins.Motion.Settings.MotionOutputSettings>(ConfigFile);
        }

        /// <summary>
        /// A null outputAxes means EnsureCompatibilityInfo has not yet succeeded; the three
        /// nullable flags are set alongside it.
        /// </summary>
        private System.Collections.Generic.HashSet<(SimHub.Plugins.Motion.Models.MotionTarget Target, SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole Axis)> outputAxes;
        private bool? hasPrimaryGeometry;
        private bool? hasSecondaryGeometry;
        private bool? canUsePrimaryGeometryAsSecondary;

        internal System.Collections.Generic.HashSet<(SimHub.Plugins.Motion.Models.MotionTarget Target, SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole Axis)> GetOutputAxes()
        {
            EnsureCompatibilityInfo();
            return outputAxes;
        }

        internal bool HasPrimaryGeometry(SimHub.Plugins.Motion.Models.MotionTarget target)
        {
            EnsureCompatibilityInfo();
            // Any target other than Primary reads the secondary flag.
            return target == SimHub.Plugins.Motion.Models.MotionTarget.Primary ? hasPrimaryGeometry.Value : hasSecondaryGeometry.Value;
        }

        internal bool CanUsePrimaryGeometryAsSecondary()
        {
            EnsureCompatibilityInfo();
            return canUsePrimaryGeometryAsSecondary.Value;
        }

        /// <summary>
        /// Lets callers check a preset's config without an exception escaping; on success error is
        /// null.
        /// </summary>
        internal bool TryEnsureCompatibilityInfo(out Exception error)
        {
            try
            {
                EnsureCompatibilityInfo();
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }
        }

        private void EnsureCompatibilityInfo()
        {
            if (outputAxes != null)
            {
                return;
            }

            var settings = GetSettings();
            // Geometry and Output are required; a null SecondaryGeometry is allowed and AddAxes
            // simply skips it.
            if (settings?.Geometry == null || settings.Output == null)
            {
                throw new InvalidDataException("Motion preset configuration '" + ConfigFile + "' is incomplete.");
            }

            // Keyed by target and role, so a role on both geometries appears twice, while repeats
            // within one geometry collapse: a primary reporting A, None, A adds only (Primary, A).
            var axes = new System.Collections.Generic.HashSet<(SimHub.Plugins.Motion.Models.MotionTarget Target, SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole Axis)>();
            AddAxes(settings.Geometry, SimHub.Plugins.Motion.Models.MotionTarget.Primary, axes);
            AddAxes(settings.SecondaryGeometry, SimHub.Plugins.Motion.Models.MotionTarget.Secondary, axes);

            var primaryGeometry = !(settings.Geometry.BaseGeometry is SimHub.Plugins.Motion.Geometry.Null.NullGeometry);
            var secondaryGeometry = settings.SecondaryGeometry != null && !(settings.SecondaryGeometry.BaseGeometry is SimHub.Plugins.Motion.Geometry.Null.NullGeometry);
            // The primary can stand in as secondary only when it is Geometry2Dof2Linear, has no
            // extra axes, and no secondary geometry exists.
            var primaryCanActAsSecondary = settings.Geometry.BaseGeometry is SimHub.Plugins.Motion.Geometry.G2Actuators.Geometry2Dof2Linear && settings.Geometry.ExtraAxis.Count == 0 && settings.SecondaryGeometry == null;

            // Everything is computed before any field is assigned, so a throw above leaves the
            // cache empty and the next query rereads the file.
            outputAxes = axes;
            hasPrimaryGeometry = primaryGeometry;
            hasSecondaryGeometry = secondaryGeometry;
            canUsePrimaryGeometryAsSecondary = primaryCanActAsSecondary;
        }

        private static void AddAxes(SimHub.Plugins.Motion.Geometry.ICompositeGeometry geometry,
            SimHub.Plugins.Motion.Models.MotionTarget target,
            System.Collections.Generic.HashSet<(SimHub.Plugins.Motion.Models.MotionTarget Target, SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole Axis)> axes)
        {
            if (geometry == null)
            {
                return;
            }

            foreach (var axis in geometry.GetOutputAxis())
            {
                // ActuatorRole.None entries are dropped and never count as an output axis.
                if (axis != SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole.None)
                {
                    axes.Add((target, axis));
                }
            }
        }
    }
}
