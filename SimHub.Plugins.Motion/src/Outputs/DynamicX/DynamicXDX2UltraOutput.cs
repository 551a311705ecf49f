/*
 * Defines a two-actuator serial output with a fixed side-left/side-right layout that sends both
 * axis values as 16-bit binary in one templated update command at 921600 baud. The base output
 * class drives it: it calls ConfigurePort while opening the port, reads Definition to build each
 * frame, and calls LoadDefaultSettings and ResetSetupWarnings to set up or restore the actuator
 * mapping.
 */
using System.IO.Ports;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;

namespace SimHub.Plugins.Motion.Outputs.DynamicX
{
    internal class DynamicXDX2UltraOutput : GenericSerialOutputV2Base
    {
        private readonly GenericProtocolDefinitionV2 definition;

        public DynamicXDX2UltraOutput()
        {
            this.definition = new GenericProtocolDefinitionV2(true)
            {
                AxisResolution = 16,
                AxisFormat = AxisFormat.Binary,
            };
            // This replaces the template of an update command the definition already holds instead
            // of adding one, so it relies on UpdateCommands being non-empty after construction;
            // Axis1a and Axis2a are filled with the first two axis values.
            this.definition.UpdateCommands[0].Command = "<84><0x0><0x2><Axis1a><Axis2a><86>";
            // If this is the only update command, RefreshRateMs in the base becomes Math.Max(1,
            // 10) = 10 ms and every tick sends it.
            this.definition.UpdateCommands[0].CommandDelay = 10;

            // Auto-assign is also disabled here, so it is off even before LoadDefaultSettings
            // runs.
            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override string Name => "DynamicX DX2 Ultra";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandDynamicX.png";

        public override GenericProtocolDefinitionV2 Definition
        {
            get
            {
                return this.definition;
            }
        }

        public override void LoadDefaultSettings()
        {
            this.Settings.LoadDefaultSettings();

            // The maximum is set before Clear, and the roles are then set at indexes 0 and 1, so
            // CurrentRoles must hold at least two entries after Clear.
            this.Settings.ActuatorOrderingSettingsEditable.MaxActuatorsEx = 2;
            this.Settings.ActuatorOrderingSettings.Clear();
            this.Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorOrdering.ActuatorRole.LinearSideLeft;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorOrdering.ActuatorRole.LinearSideRight;
            // The layout is fixed, so it is marked as configured right away.
            this.Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
            // ConfigurationDone is set again after the base reset so the fixed two-role layout
            // stays marked configured, whatever the reset changed.
            this.Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        public override void ConfigurePort(ISerialPort serialPort)
        {
            // ConfigurePort is called from BeforeSerialOpen before the base sets the timeouts;
            // both handshake lines stay low and the frame is 8N1.
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.BaudRate = 921600;
        }
    }
}
