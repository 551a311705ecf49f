/*
 * Configures the base manager for this game with the small packet layout and keeps pit lane
 * changes from affecting motion feedback.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodeMastersDirt4InstallManager))]
    public class CodemastersDirt4Manager : CodemastersManager
    {
        public CodemastersDirt4Manager() : base(largeBin: false)
        {

        }
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
            => base.GD_GetFeedbackCapabilities(contextual).IgnorePitLaneChangeForMotion();
    }
}
