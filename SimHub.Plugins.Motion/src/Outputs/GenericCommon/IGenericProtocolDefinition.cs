/*
 * Definition contract read by command parts. Its axis resolution is a plain int, not the
 * AxisResolution enum, and RaiseDefinitionChanged announces edits.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public interface IGenericProtocolDefinition
    {
        AxisFormat AxisFormat { get; set; }
        int AxisResolution { get; set; }
        SettingsBuilder SettingsBuilder { get; }
        void RaiseDefinitionChanged();
    }
}
