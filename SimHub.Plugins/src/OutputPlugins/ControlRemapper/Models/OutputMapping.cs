// Written for the control remapper: the output side of the remapper (the virtual
// controller's buttons and axes, the emulated keys and the virtual buttons); no file declared it.
// Built from ControlMapperPluginSettings, OutputMappingProfile, RoleAssistantDialog and the
// import/export of RemapperSettingsUI.
using System;
using System.Linq;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class OutputMapping
    {
        /// <summary>
        /// vJoy devices have at most 128 buttons.
        /// </summary>
        public const int ButtonCount = 128;

        public TargetControllerMapping ControllerMapping { get; } = new TargetControllerMapping();

        /// <summary>
        /// Gives the virtual controller its 128 buttons and one axis per vJoy axis (X, Y, Z, Rx, Ry,
        /// Rz, Slider1), keeping the roles already set. With defaults, the unassigned ones get the
        /// default role names ("Button 1"..., "Axis X"...).
        /// </summary>
        public void Init(bool withDefaults)
        {
            ControllerMapping.Update(ButtonCount, 0);
            foreach (var axis in new[] { Axis.X, Axis.Y, Axis.Z, Axis.Rx, Axis.Ry, Axis.Rz, Axis.Slider1 })
            {
                if (!ControllerMapping.Axis.Any(i => i.AxisName == axis))
                    ControllerMapping.Axis.Add(new AxisOutputMap { AxisName = axis, Direction = Movement.MinToMax });
            }

            if (withDefaults)
            {
                foreach (var button in ControllerMapping.Buttons.Where(i => !i.HasRoleAssigned))
                    button.TargetRole = "Button " + (button.ButtonId + 1);
                foreach (var axis in ControllerMapping.Axis.Where(i => !i.HasRoleAssigned))
                    axis.TargetRole = "Axis " + axis.AxisName;
            }
        }

        /// <summary>
        /// Takes every role off the outputs and drops the keys and virtual buttons.
        /// </summary>
        public void Clear()
        {
            foreach (var button in ControllerMapping.Buttons)
                button.TargetRole = null;
            foreach (var axis in ControllerMapping.Axis)
                axis.TargetRole = null;
            ControllerMapping.Keys.Clear();
            ControllerMapping.VirtualButtons.Clear();
        }
    }
}
