/*
 * Provides one four-actuator serial output that three branded subclasses reuse, changing only
 * their display name and icon. The protocol adds a single update command that sends "HA" followed
 * by four 16-bit axis values with a 4 ms delay. The default layout puts the actuators at the four
 * corners, each parked at position 0, with auto-assign off. The port runs at 115200 baud, 8N1,
 * with RTS raised.
 */
using System.IO.Ports;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;

namespace SimHub.Plugins.Motion.Outputs.GM53Dofs
{
    internal class GM53DofsOutput : GenericSerialOutputV2Base
    {
        /// <summary>
        /// This field is assigned only in the constructor and is returned unchanged by Definition.
        /// </summary>
        private GenericProtocolDefinitionV2 definition;

        public GM53DofsOutput()
        {
            // AxisFormat is not set here, so it keeps the definition's default.
            definition = new GenericProtocolDefinitionV2(true);

            definition.AxisResolution = 16;

            // The command is appended, not written over index 0; its 4 ms delay sets the refresh
            // rate when it is the only update command, and otherwise it is the minimum gap between
            // sends in UpdateInternal.
            definition.UpdateCommands.Add(new GenericCommand(true) { Command = "HA<Axis1a><Axis2a><Axis3a><Axis4a>", CommandDelay = 4 });

            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override void LoadDefaultSettings()
        {
            this.Settings.LoadDefaultSettings();

            // The maximum is set before Clear, and indexes 0 to 3 are written afterwards, so
            // CurrentRoles must hold four entries.
            this.Settings.ActuatorOrderingSettingsEditable.MaxActuatorsEx = 4;
            this.Settings.ActuatorOrderingSettings.Clear();
            // Roles go around the frame in index order: front right, rear right, rear left, front
            // left.
            this.Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorOrdering.ActuatorRole.LinearCornerFrontRight;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorOrdering.ActuatorRole.LinearCornerRearRight;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorOrdering.ActuatorRole.LinearCornerRearLeft;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorOrdering.ActuatorRole.LinearCornerFrontLeft;
            // All four actuators park at 0, and parking takes effect only because
            // UseParkPositionEx is turned on below.
            this.Settings.ActuatorOrderingSettings.CurrentRoles[0].ParkPosition = 0;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[1].ParkPosition = 0;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[2].ParkPosition = 0;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[3].ParkPosition = 0;
            this.Settings.ActuatorOrderingSettings.UseParkPositionEx = true;
            this.Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }
        public override GenericProtocolDefinitionV2 Definition
        {
            get
            {
                return this.definition;
            }
        }

        public override void ConfigurePort(ISerialPort serialPort)
        {
            // Unlike the DynamicX output, RTS is raised here; DTR stays low.
            serialPort.RtsEnable = true;
            serialPort.DtrEnable = false;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.BaudRate = 115200;
        }
    }

    /// <summary>
    /// This subclass and the two that follow inherit the protocol, defaults and port setup, and
    /// override only Name and PreviewIcon.
    /// </summary>
    class ThermaltakeGM53DofsOutput : GM53DofsOutput
    {
        public override string Name => "Thermaltake GM5 3DOF Motion System";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandThermaltake.png";
    }

    class TrakRacer3DOFMotionSystemOutput : GM53DofsOutput
    {
        public override string Name => "Trak Racer 3DOF Motion System";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTrackracer.png";
    }

    class RaceBearMotion4XOutput : GM53DofsOutput
    {
        public override string Name => "Race Bear Motion 4X";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandRaceBear.png";
    }
}
