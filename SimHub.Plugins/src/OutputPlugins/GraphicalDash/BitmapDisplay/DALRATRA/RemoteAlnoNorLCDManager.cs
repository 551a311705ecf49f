/*
 * Manager for an AlnoNor LCD that converts each frame with the native routine to two bytes per
 * pixel at the start of the shared buffer, then calls Draw. The USB vendor and product IDs for the
 * connection request are read from the settings each time the parameters are built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.BitmapDisplay.Dalratra;
using SimHub.Plugins.Devices.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;

/// <summary>
/// Manager for AlnoNor LCD screens whose USB IDs come from the settings, so a user can point it at a
/// specific device.
/// </summary>
public class RemoteAlnoNorLCDManager : RemoteDisplayManagerBase<AlnoNorLCDService, AlnoNorLCDSettings, AlnoNorLCDModel>
{
    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
        IntPtr target, int targetMargin, bool flip);

    public RemoteAlnoNorLCDManager(AlnoNorLCDSettings settings) : base(800, 480, "AlnonorLCD", settings, 300, 60)
    {
    }
    public override Dictionary<string, object> GetExtraConnectionRequestParameters()
    {
        return new Dictionary<string, object>
        {
            { "vid", (Settings as AlnoNorLCDSettings).VendorId },
            { "pid", (Settings as AlnoNorLCDSettings).ProductId },
        };
    }
    public override int GetBufferSize(AlnoNorLCDModel displayinfo)
    {
        // No margin is reserved, so an 800 by 480 model needs 768,000 bytes.
        return displayinfo.Width * displayinfo.Height * 2;
    }
    protected override Size GetCurrentSize(AlnoNorLCDModel CurrentModel)
    {
        return new Size(CurrentModel.Width, CurrentModel.Height);
    }
    protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
    {
        // The frame stays pinned for the native call; flipDisplay is passed unchanged and the
        // margin is 0.
        fixed (byte* sourcePointer = bmp)
        {
            ConvertToRGB635((IntPtr)sourcePointer, width, height, GetMMFPointer(), 0, flipDisplay);
        }
        Draw();
    }
}
