/*
 * Drives a fixed four-actuator serial motion output whose only update command is an "HA" prefix
 * followed by four axis values, with axis resolution 16. The port runs at 115200 baud, 8 data
 * bits, no parity and one stop bit. The constructor builds the protocol definition once.
 * LoadDefaultSettings resets actuator ordering to four corner roles, parks every actuator at zero
 * and turns off auto-assignment. The three subclasses change only the displayed name and icon, so
 * they share this protocol, port setup and defaults.
 */
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;
using System.IO.Ports;

namespace SimHub.Plugins.Motion.Outputs.GM53Dofs
{
    internal class GM53DofsOutput : GenericSerialOutputV2Base
    {
        private GenericProtocolDefinitionV2 definition;

        public GM53DofsOutput()
        {
            definition = new GenericProtocolDefinitionV2(true);
            definition.AxisResolution = 16;
            // Because this is the only update command, the refresh rate becomes Math.Max(1, 4) = 4
            // ms, and the command is sent on every update cycle.
            definition.UpdateCommands.Add(new GenericCommand(true) { Command = "HA<Axis1a><Axis2a><Axis3a><Axis4a>", CommandDelay = 4 });
            // Auto-assign is turned off here as well, so a newly built output already has it off
            // before LoadDefaultSettings runs.
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override void LoadDefaultSettings()
        {
            // The base defaults load first so that the assignments below replace them rather than
            // being replaced by them.
            Settings.LoadDefaultSettings();

            // The limit is set to four before clearing, and indices 0 to 3 below are then written
            // one per corner.
            Settings.ActuatorOrderingSettingsEditable.MaxActuatorsEx = 4;
            Settings.ActuatorOrderingSettings.Clear();
            // Going from front right to rear right, rear left and front left walks the corners
            // clockwise when seen from above.
            Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearCornerFrontRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearCornerRearRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.LinearCornerRearLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorRole.LinearCornerFrontLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[0].ParkPosition = 0;
            Settings.ActuatorOrderingSettings.CurrentRoles[1].ParkPosition = 0;
            Settings.ActuatorOrderingSettings.CurrentRoles[2].ParkPosition = 0;
            Settings.ActuatorOrderingSettings.CurrentRoles[3].ParkPosition = 0;
            // With park positions enabled, every actuator parks at 0.
            Settings.ActuatorOrderingSettings.UseParkPositionEx = true;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override GenericProtocolDefinitionV2 Definition => definition;

        public override void ConfigurePort(ISerialPort serialPort)
        {
            //override the dtr rts config
            serialPort.RtsEnable = true;
            serialPort.DtrEnable = false;

            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.BaudRate = 115200;
        }
    }

    /// <summary>
    /// Only Name and PreviewIcon differ from GM53DofsOutput.
    /// </summary>
    internal class ThermaltakeGM53DofsOutput : GM53DofsOutput
    {
        public override string Name => "Thermaltake GM5 3DOF Motion System";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandThermaltake.png";
    }

    internal class TrakRacer3DOFMotionSystemOutput : GM53DofsOutput
    {
        public override string Name => "Trak Racer 3DOF Motion System";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTrackracer.png";
    }

    internal class RaceBearMotion4XOutput : GM53DofsOutput
    {
        public override string Name => "Race Bear Motion 4X";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandRaceBear.png";
    }
}
