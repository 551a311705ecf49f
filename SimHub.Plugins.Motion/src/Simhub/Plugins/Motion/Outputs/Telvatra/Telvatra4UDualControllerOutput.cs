/*
 * Deprecated dual-controller output. Keep-alive, update and stop do nothing, and configuration
 * errors and reserved serial ports are always empty sequences. Starting it throws, so it can be
 * listed and show its settings panel but cannot run.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.Telvatra.UI;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    /// <summary>
    /// DEPRECATED
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class Telvatra4UDualControllerOutput : MotionOutputBase<OutputSettingsBase>
    {
        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
        }

        public override void ApplySettings()
        {
            base.ApplySettings();
        }

        [JsonIgnore]
        public override string Name => "DEPRECATED : Telvatra Dual Telvatra4U Controller";

        /// <summary>
        /// Each read creates a new settings control bound to this output.
        /// </summary>
        public override Control SettingsControl => new TelvatraDualT4UControllerOutputSettings { Output = this };

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTelvatra.png";

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
        }

        protected override void StartInternal()
        {
            // Any attempt to start this output fails with this exception.
            throw new Exception("The Telvatra Dual Telvatra4U Controller output is deprecated");
        }

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment)
        {
            // yield break produces an empty sequence, so no errors are reported whatever
            // ignoreAxisAssignment is.
            yield break;
        }

        public override IEnumerable<string> GetReservedSerialPorts()
        {
            // An empty sequence means this output reserves no serial ports.
            yield break;
        }

        public override void StopInternal()
        {
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, OutputSettingsBase currentSettings)
        {
        }
    }
}
