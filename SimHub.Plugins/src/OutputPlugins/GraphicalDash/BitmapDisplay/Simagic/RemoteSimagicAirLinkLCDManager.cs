/*
 * Drives an AirLink-family Simagic LCD through shared memory. The buffer holds 4 bytes per pixel
 * of the width and height the service reports, and each frame is copied into shared memory before
 * Draw. Connection requests carry the target product id, the product ids to exclude and the LED
 * count, all read from the settings.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Altavia;
using SimHub.BitmapDisplay.Altavia.AirLink;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class RemoteSimagicAirLinkLCDManager : RemoteDisplayManagerBase<SimagicAirLinkLCDService,
            SimagicLCDSettings, SimagicVersionInfo>
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConvertToRGB635(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target, Int32 targetMargin, bool flip);

        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target, Int32 targetMargin, bool flip);


        public RemoteSimagicAirLinkLCDManager(SimagicLCDSettings settings)
            : base(800, 480, "SimagicAirLinkLCD", settings, 300, 60)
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
            // The array stays pinned only while it is copied. Draw runs after the fixed block,
            // once the raw pointer is no longer used.
            fixed (byte* p = bmp)
                {
                SetMMFContent((IntPtr)p, (width * height) * 4);
                }
                Draw();
        }

        protected override bool PollTouch => true;
        
        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // If Settings is not a SimagicLCDSettings, pid falls back to 0.
            var args = new Dictionary<string, object>() { { "pid", (Settings as SimagicLCDSettings)?.TargetProductId ?? 0 } };
            // ToArray sends a plain int array, and missing exclusions become an empty array. With
            // SimagicAirLinkLCDSettings, this holds the dedicated wheel display product ids.
            args.Add("excludedPids", (Settings as SimagicLCDSettings)?.ExcludedProductIds?.ToArray() ?? Array.Empty<int>());
            // LEDsCount is the settings' HardwareLEDs, which is 21 for the AirLink settings.
            args.Add("LEDsCount", Settings.HardwareLEDs);
            return args;
        }
    }

}
