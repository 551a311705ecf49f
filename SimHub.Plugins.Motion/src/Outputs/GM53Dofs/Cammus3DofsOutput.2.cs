/*
 * Defines a fixed serial motion output for a four-actuator rig on top of the generic serial V2
 * base. The constructor builds a root protocol definition with one update command,
 * LoadDefaultSettings pins the four corner roles, and ConfigurePort sets the line parameters. The
 * base class reads Definition to drive updates, so the command template set here is what goes on
 * the wire.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;

using System.IO.Ports;


namespace SimHub.Plugins.Motion.Outputs.GM53Dofs
{
    internal class Cammus3DofsOutput : GenericSerialOutputV2Base
    {
        private GenericProtocolDefinitionV2 definition;

        public Cammus3DofsOutput()
        {
            definition = new GenericProtocolDefinitionV2(isRoot: true);
            definition.AxisResolution = 8;
            // The template places the four axis placeholders between two fixed leading bytes and
            // two fixed trailing bytes. No start, stop or idle commands are defined.
            definition.UpdateCommands.Add(new GenericCommand(true) { Command = "<0x61><0x62><Axis1><Axis2><Axis3><Axis4><0x63><0x64>", CommandDelay = 2 });
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override string Name => "Cammus Dynamic Racing Simulator";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandCammus.png";

        public override void LoadDefaultSettings()
        {
            this.Settings.LoadDefaultSettings();
            // Clear runs after the maximum is set to four. The four CurrentRoles indexes are then
            // assigned front-left, front-right, rear-left and rear-right. Auto-assign stays off so
            // that this mapping is not replaced.
            this.Settings.ActuatorOrderingSettingsEditable.MaxActuatorsEx = 4;
            Settings.ActuatorOrderingSettings.Clear();
            Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorOrdering.ActuatorRole.LinearCornerFrontLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorOrdering.ActuatorRole.LinearCornerFrontRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorOrdering.ActuatorRole.LinearCornerRearLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorOrdering.ActuatorRole.LinearCornerRearRight;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
            // Marks the ordering as configured again after the base reset, because the roles are
            // set in code by LoadDefaultSettings.
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        public override GenericProtocolDefinitionV2 Definition => this.definition;

        public override void ConfigurePort(ISerialPort serialPort)
        {
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            // 115200 baud, 8 data bits, no parity and one stop bit, with the RTS and DTR lines not
            // asserted.
            serialPort.BaudRate = 115200;
        }
    }
}
