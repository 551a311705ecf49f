/*
 * Drives the Alpha GT wheel LCD through shared memory. The buffer is sized at 4 bytes per pixel of
 * the size the service reports, and each frame is copied unchanged before Draw. Connection
 * requests send the settings' product id, excluded ids and LED count.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Altavia;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class RemoteSimagicAlphaGtLCDManager : RemoteDisplayManagerBase<SimagicWheelLCDService,
            SimagicLCDSettings, SimagicVersionInfo>
    {
        /// <summary>
        /// Passes 640 by 172 to the base, where the other Simagic managers pass 800 by 480.
        /// </summary>
        public RemoteSimagicAlphaGtLCDManager(SimagicLCDSettings settings)
            : base(640, 172, "SimagicAlphaGtLCD", settings, 300, 60)
        {
        }

        public override int GetBufferSize(SimagicVersionInfo displayinfo)
        {
            return (displayinfo.Width * displayinfo.Height) * 4;
        }

        protected override Size GetCurrentSize(SimagicVersionInfo currentModel)
        {
            return new Size(currentModel.Width, (int)currentModel.Height);
        }

        protected unsafe override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            // The array is pinned only for the copy, and Draw follows once the pointer is out of
            // use.
            fixed (byte* p = bmp)
                {
                SetMMFContent((IntPtr)p, (width * height) * 4);
                }
                Draw();
        }

        protected override bool PollTouch => true;
        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // With SimagicAlphaGtLCDSettings, pid is its fixed target id, the exclusion list is
            // empty and the LED count is 0.
            var args = new Dictionary<string, object>() { { "pid", (Settings as SimagicLCDSettings)?.TargetProductId ?? 0 } };
            args.Add("excludedPids", (Settings as SimagicLCDSettings)?.ExcludedProductIds?.ToArray() ?? Array.Empty<int>());
            args.Add("LEDsCount", Settings.HardwareLEDs);
            return args;
        }
    }

}
