/*
 * Configures the base manager with the small packet layout, turns fuel emulation off and keeps pit
 * lane changes out of motion feedback. Pauses are judged by whether the packet time value
 * advances.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using System;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodeMastersDirtRally2InstallManager))]
    public class CodemastersDirtRally2Manager : CodemastersManager
    {
        public CodemastersDirtRally2Manager() : base(largeBin: false)
        {
        }

        DateTime lastTimechange = DateTime.MinValue;

        public override bool GD_EmulateFuel() => false;
        protected override bool IsGamePaused()
        {
            if (data.NewData != null && data.OldData != null)
            {
                if (NewData.Raw.Time != OldData.Raw.Time)
                {
                    lastTimechange = DateTime.Now;
                }
            }

            // Reports paused once the time field has not changed for over 500 ms. Before any
            // change is seen, lastTimechange is MinValue, so it reports paused.
            return (DateTime.Now - lastTimechange).TotalMilliseconds > 500;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
            => base.GD_GetFeedbackCapabilities(contextual).IgnorePitLaneChangeForMotion();
    }
}
