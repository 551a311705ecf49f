/*
 * Describes a Cammus motion simulator as a serial output. It reuses the generic serial V2 base and
 * supplies a fixed protocol definition, four preset corner actuators and an 8N1, 115200-baud port
 * setup. Actuator auto-assignment is turned off both in the constructor and again after defaults
 * are loaded, so the preset order is never reassigned.
 */
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;
using System.IO.Ports;

namespace SimHub.Plugins.Motion.Outputs.GM53Dofs
{
    internal class Cammus3DofsOutput : GenericSerialOutputV2Base
    {
        GenericProtocolDefinitionV2 definition;
        public Cammus3DofsOutput() : base()
        {
            // The definition is built once per instance. Each update frame places the four axis
            // values between two fixed leading bytes and two fixed trailing bytes.
            definition = new GenericProtocolDefinitionV2(true);
            definition.AxisResolution = 8;
            definition.UpdateCommands.Add(new GenericCommand(true) {
                Command = "<0x61><0x62><Axis1><Axis2><Axis3><Axis4><0x63><0x64>",
                CommandDelay=2
            });
            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }
        public override string Name => "Cammus Dynamic Racing Simulator";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandCammus.png";

        public override void LoadDefaultSettings()
        {
            // The base defaults are loaded first so that the Cammus-specific values below
            // overwrite them rather than being overwritten.
            Settings.LoadDefaultSettings();
            // Set Actuator count to 4
            this.Settings.ActuatorOrderingSettingsEditable.MaxActuatorsEx = 4;
            // Clear all
            this.Settings.ActuatorOrderingSettings.Clear();
            // Predefined settings
            this.Settings.ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearCornerFrontLeft;
            // CurrentRoles indexes 0 to 3 are used here, which relies on MaxActuatorsEx having
            // been set to 4 above.
            this.Settings.ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearCornerFrontRight;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.LinearCornerRearLeft;
            this.Settings.ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorRole.LinearCornerRearRight;
            // Do not show setup window
            this.Settings.ActuatorOrderingSettings.ConfigurationDone = true;

            // This is set again here because loading the default settings can replace the value
            // set in the constructor.
            this.Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
        }

        public override void ResetSetupWarnings()
        {
            // ConfigurationDone is set after the base reset so that the reset cannot leave it
            // cleared.
            base.ResetSetupWarnings();
            // Pas la peine d'avoir cette fenêtre qui reste ouverte tout le temps, vu qu'on ne peut pas changer l'ordre des vérins et le nombre de vérins de nos jours
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }
        public override GenericProtocolDefinitionV2 Definition => definition;

        public override void ConfigurePort(ISerialPort serialPort)
        {
            // RTS and DTR are held low, and the data format is fixed at 8 data bits, one stop bit
            // and no parity.
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;
            // Set protocol settings.
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            serialPort.BaudRate = 115200;
        }
    }
}
