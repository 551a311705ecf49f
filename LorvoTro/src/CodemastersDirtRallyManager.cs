using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace LorvoTro
{
    /// <summary>
    /// Dirt Rally sends the same motion datagram as Dirt Rally 2.0 and Dirt 4.
    /// </summary>
    [GameInstallManager(typeof(CodeMastersDirtRallyInstallManager))]
    public class CodemastersDirtRallyManager : CodemastersManager
    {
        public CodemastersDirtRallyManager() : base(largeBin: false)
        {
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
            => base.GD_GetFeedbackCapabilities(contextual).IgnorePitLaneChangeForMotion();
    }
}
