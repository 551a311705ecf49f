/*
 * Drives a generic display that is fed through shared memory. The frame buffer is sized from the
 * render size the connected service reports, and the service's touch setting decides the touch
 * mode. Each frame goes through GenericMMFBitmapSender, and Draw is called after it. A signal from
 * ConnectionNotifier restarts the connection attempt at once instead of waiting for the next
 * retry.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using System;
using System.Drawing;
using static SimHub.Plugins.Music;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF
{
    public class RemoteGenericMMFManagerV2 : RemoteDisplayManagerBase<GenericMMFServiceV2,
            GenericMMFSettingsV2,
            GenericMMFServiceV2Info>
    {
        public RemoteGenericMMFManagerV2(GenericMMFSettingsV2 settings)
            : base(800, 480, "MMFV2", settings, 300, 25)
        {
            // The handler is added through WeakEventManager, so the process-wide notifier
            // singleton does not hold this manager alive. Each request it raises ends up in
            // ResetConnectionAttempt.
            System.Windows.WeakEventManager<ConnectionNotifier, EventArgs>.AddHandler(ConnectionNotifier.GetInstance(), "ConnectionRequested", ConnectionRequested);
        }

        private void ConnectionRequested(object sender, EventArgs e)
        {
            ResetConnectionAttempt();
        }

        protected override bool PollTouch => true;

        /// <summary>
        /// Four bytes for each rendered pixel; a 480x272 render needs 522,240 bytes.
        /// </summary>
        public override int GetBufferSize(GenericMMFServiceV2Info displayinfo)
        {
            return displayinfo.RenderWidth * displayinfo.RenderHeight * 4;
        }

        protected override Size GetCurrentSize(GenericMMFServiceV2Info CurrentModel)
        {
            return new Size(CurrentModel.RenderWidth, CurrentModel.RenderHeight);
        }
        public override TouchMode? ForcedTouchMode
        {
            get
            {
                // Any touch setting other than Simplified or Regular returns null, which leaves
                // the touch mode unforced.
                switch(CurrentModel.TouchMode)
                {
                    case TouchModes.Simplified: return TouchMode.Simplified;
                    case TouchModes.Regular: return TouchMode.Regular;
                    default: return null;
                }
            }
        }
        public override bool EnableTouchTraces => CurrentModel.TouchTraces;
        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            GenericMMFBitmapSender.SendBitmapToMMF(bmp, width, height, flipDisplay, GetMMFPointer(), SetMMFContent);
            Draw();
        }

    }


}
