/*
 * Sizes the shared-memory frame at 4 bytes per pixel of what the service reports. It sends the
 * Valravo ids and the LED flag with each connection request, and copies each frame unchanged
 * before Draw.
 */
using System.Collections.Generic;
using System.Drawing;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Valravo;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Valravo
{
    /// <summary>
    /// Manager for Valravo wheel screens driven through shared memory.
    /// </summary>
    public class RemoteValravoLCDManager : RemoteDisplayManagerBase<ValravoLCDService,
            ValravoLCDSettings, ValravoDisplayInfo>
    {
        public RemoteValravoLCDManager(ValravoLCDSettings settings)
            : base(800, 480, "ValravoLCD", settings, 300, 60)
        {
        }

        public override int GetBufferSize(ValravoDisplayInfo displayInfo)
        {
            return displayInfo.Width * displayInfo.Height * 4;
        }

        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            var s = (ValravoLCDSettings)Settings;
            // Null ids go out as empty strings. EnableLeds follows the stored LED count, not the
            // count the screen reports.
            return new Dictionary<string, object>
            {
                ["Valravo.ManufacturerId"] = s.ManufacturerId ?? string.Empty,
                ["Valravo.ProductId"] = s.ProductId ?? string.Empty,
                ["Valravo.EnableLeds"] = s.HasHardwareLEDs
            };
        }
        protected override Size GetCurrentSize(ValravoDisplayInfo currentModel)
        {
            ((ValravoLCDSettings)Settings).AvailableLedCount = currentModel.LedCount;
            return new Size(currentModel.Width, currentModel.Height);
        }

        protected override void SendBitmap(byte[] bitmap, int width, int height, bool flipDisplay)
        {
            // The array overload of SetMMFContent is used, so no fixed block is needed here.
            SetMMFContent(bitmap, width * height * 4);
            Draw();
        }
    }
}
