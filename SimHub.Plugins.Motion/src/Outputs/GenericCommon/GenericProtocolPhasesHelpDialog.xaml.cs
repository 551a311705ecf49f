using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// Help on the command phases of a generic protocol (the command lists of GenericProtocolDefinitionV2).
    /// </summary>
    public partial class GenericProtocolPhasesHelpDialog : SHDialogContentBase
    {
        public GenericProtocolPhasesHelpDialog()
        {
            InitializeComponent();
        }
    }
}
