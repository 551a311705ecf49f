/*
 * Drives the base Simagic LCD through shared memory. The buffer is 4 bytes per pixel of the
 * reported size, and each frame is copied unchanged and then drawn. Its connection request holds
 * only the target product id and LED count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GameReaderCommon;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Altavia;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.BitmapDisplay.Altavia.Dash4;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class RemoteSimagicLCDManager : RemoteDisplayManagerBase<SimagicDash4LCDService,
            SimagicLCDSettings, SimagicVersionInfo>
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConvertToRGB635(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target, Int32 targetMargin, bool flip);

        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target, Int32 targetMargin, bool flip);


        /// <summary>
        /// Created by SimagicLCDSettings with UseExternalProcess set to true.
        /// </summary>
        public RemoteSimagicLCDManager(SimagicLCDSettings settings)
            : base(800, 480, "SimagicLCD", settings, 300, 60)
        {
        }

        public override int GetBufferSize(SimagicVersionInfo displayinfo)
        {
            return (displayinfo.Width * displayinfo.Height) * 4;
        }

        protected override Size GetCurrentSize(SimagicVersionInfo CurrentModel)
        {
            return new Size(CurrentModel.Width, (int)CurrentModel.Height);
        }

        protected unsafe override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            // Pinning lasts only for the copy; Draw follows outside the fixed block.
            fixed (byte* p = bmp)
                {
                SetMMFContent((IntPtr)p, (width * height) * 4);
                }
                Draw();
        }

        protected override bool PollTouch => true;
        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // No excludedPids entry is sent, unlike in the wheel managers. With plain
            // SimagicLCDSettings, pid is 0 and LEDsCount defaults to 21.
            return new Dictionary<string, object>() { { "pid", (Settings as SimagicLCDSettings)?.TargetProductId ?? 0 }, { "LEDsCount", Settings.HardwareLEDs } };
        }
    }

}
