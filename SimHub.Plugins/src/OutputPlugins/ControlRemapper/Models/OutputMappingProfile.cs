/*
 * Saves and loads output mapping profiles as .shcmoprofile files, each wrapping one OutputMapping.
 * The two initialisation hooks differ only in the flag passed to OutputMapping.Init: InitProfile
 * passes false and SetProfileDefaults passes true. Profiles supply no content control, and copying
 * properties between profiles changes nothing.
 */
using SimHub.Plugins.ProfilesCommon;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class OutputMappingProfilesSettings : ProfileSettingsBase<OutputMappingProfile, OutputMappingProfilesSettings>
    {
        public override string FileFilter => "Control mapper output profile (*.shcmoprofile)|*.shcmoprofile";

        public override void InitProfile(OutputMappingProfile p)
        {
            p.OutputMapping.Init(false);
        }

        public override void SetProfileDefaults(OutputMappingProfile p)
        {
            p.OutputMapping.Init(true);
        }
    }

    public class OutputMappingProfile : ProfileBase<OutputMappingProfile, OutputMappingProfilesSettings>
    {
        public OutputMapping OutputMapping { get; } = new OutputMapping();

        public override Control ProfileContentControl => null;

        public override void CopyProfilePropertiesFrom(OutputMappingProfile p)
        {
          
        }
    }
}
