/*
 * Manager for Syvatia LCD screens that writes each frame into the shared buffer at two bytes per
 * pixel and then calls Draw. Because the frame is turned, GetCurrentSize swaps the model's Width
 * and Height; the buffer size is the same product either way. The flip request is inverted before
 * the native call, and the connection request carries no extra parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Syvatia;
using TaltaZa.DeviceInformations;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Syvatia;

/// <summary>
/// Syvatia manager that always rotates the image 90 degrees into a 16-bit frame.
/// </summary>
public class RemoteSyvatiaLCDManager : RemoteDisplayManagerBase<SyvatiaLCDService, SyvatiaLCDSettings, SyvatiaVersionInfo>
{
    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
        IntPtr target, int targetMargin, bool flip);
    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target, int targetMargin, bool flip);

    public RemoteSyvatiaLCDManager(SyvatiaLCDSettings settings) : base(854, 480, "SyvatiaLCD", settings, 300, 60)
    {

    }

    public override int GetBufferSize(SyvatiaVersionInfo displayinfo)
    {
        // Example: an 854 by 480 model needs 854 × 480 × 2 = 819,840 bytes.
        return displayinfo.Width * (int)displayinfo.Height * 2;
    }

    protected override Size GetCurrentSize(SyvatiaVersionInfo CurrentModel)
    {
        // Height becomes the width and Width becomes the height, so an 854 by 480 model reports
        // 480 by 854.
        return new Size(CurrentModel.Height, (int) CurrentModel.Width);
    }

    protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
    {
        fixed (byte* sourcePointer = bmp)
        {
            // flipDisplay is negated, so a false setting passes true to the native routine; the
            // margin is 0.
            Rotate90AndConvertToRGB635((IntPtr)sourcePointer, width, height, GetMMFPointer(), 0, !flipDisplay);
        }

        Draw();
    }

    public override Dictionary<string, object> GetExtraConnectionRequestParameters()
    {
        // The returned dictionary is always empty.
        var res = new Dictionary<string, object>();
        var list = DeviceInformation.GetDeviceInformation()
            .FindByVidPid(0x3514, 0x1000)
            .Where(i => i.DeviceService == "WINUSB").ToList();
        return res;
    }
}
