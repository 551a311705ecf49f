/*
 * Two display managers that turn each rendered frame into a two-bytes-per-pixel image inside the
 * shared buffer returned by GetMMFPointer, then call Draw. Each SendBitmap pins the frame and
 * passes its pointer to a native conversion routine. Draw is called only after the conversion has
 * written the buffer. GetBufferSize must cover everything the conversion writes. The AlnoNor
 * variant sends constant USB IDs in its connection request, while the DALRATRA class builds its
 * request from its settings and the device detector.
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
/// Variant that takes DALRATRA settings and always connects with a fixed vendor and product ID
/// instead of configured ones.
/// </summary>
public class RemoteAlnoNorLCDManagerAuto : RemoteDisplayManagerBase<AlnoNorLCDService, DALRATRASettings, AlnoNorLCDModel>
{
    /// <summary>
    /// Native routine from the bundled maths library, called with the C calling convention; this
    /// class always passes a target margin of 0.
    /// </summary>
    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
        IntPtr target, int targetMargin, bool flip);

    public RemoteAlnoNorLCDManagerAuto(DALRATRASettings settings) : base(800, 480, "AlnonorLCD", settings, 300, 60)
    {
    }
    internal override double PixelRatio()
    {
        return 1.06;
    }
    public override Dictionary<string, object> GetExtraConnectionRequestParameters()
    {
        return new Dictionary<string, object>
        {
            { "vid", 0x2ADD },
            { "pid", 0x1005 },
        };
    }
    public override int GetBufferSize(AlnoNorLCDModel displayinfo)
    {
        // Two bytes per pixel and no margin, so an 800 by 480 model needs 800 × 480 × 2 = 768,000
        // bytes.
        return displayinfo.Width * displayinfo.Height * 2;
    }
    protected override Size GetCurrentSize(AlnoNorLCDModel CurrentModel)
    {
        return new Size(CurrentModel.Width, CurrentModel.Height);
    }
    protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
    {
        // Pinning stops the garbage collector from moving the array while native code reads
        // through the pointer; the pointer is valid only inside this block.
        fixed (byte* sourcePointer = bmp)
        {
            ConvertToRGB635((IntPtr)sourcePointer, width, height, GetMMFPointer(), 0, flipDisplay);
        }
        // Called only after the conversion has returned, so the buffer already holds the whole
        // frame.
        Draw();
    }
}

/// <summary>
/// DALRATRA manager; it may rotate the image and it reserves a margin ahead of the pixel data.
/// </summary>
public class RemoteDALRATRAManager : RemoteDisplayManagerBase<DALRATRAService, DALRATRASettings, DALRATRAModel>
{
    /// <summary>
    /// Used instead of the plain conversion when the model is not in landscape; it takes the same
    /// arguments.
    /// </summary>
    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target, int targetMargin, bool flip);

    [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
        IntPtr target, int targetMargin, bool flip);

    public RemoteDALRATRAManager(DALRATRASettings settings) : base(800, 480, "DALRATRA", settings, 300, 60)
    {
        settings.PropertyChanged += Settings_PropertyChanged;
    }

    public override Dictionary<string, object> GetExtraConnectionRequestParameters()
    {
        // Settings is cast to DALRATRASettings for each entry, and the list of known revisions
        // comes from the device detector rather than from the settings.
        return new Dictionary<string, object>
        {
            { "LEDsCount", (Settings as DALRATRASettings).HardwareLEDs },
            { "RequestedRevisions", (Settings as DALRATRASettings).RevisionIds },
            { "KnownRevisions", DevicesDetector.KnownDalratraRevisions() },
        };
    }

    private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

    }

    public override int GetBufferSize(DALRATRAModel displayinfo)
    {
        // The buffer size includes the model's Margin, the same margin that SendBitmap passes to
        // the conversion; for example, 800 by 480 with a Margin of 16 needs 768,000 + 16 = 768,016
        // bytes.
        return displayinfo.Width*displayinfo.Height*2 + displayinfo.Margin;
    }

    protected override Size GetCurrentSize(DALRATRAModel CurrentModel)
    {
        return new Size(CurrentModel.Width, CurrentModel.Height);
    }

    protected override unsafe void SendBitmap(byte[] bmp, int width, int height,bool flipDisplay)
    {
        // InvertFlip reverses the requested flip: flipDisplay true with InvertFlip true gives
        // false, and flipDisplay false with InvertFlip true gives true.
        bool flip = flipDisplay;
        if (CurrentModel.InvertFlip)
            flip = !flipDisplay;

        fixed (byte* sourcePointer = bmp)
        {
            // Portrait models go through the rotating conversion and landscape models are
            // converted as they are; both get the model's Margin and the combined flip.
            if (!CurrentModel.Landscape)
            {
                Rotate90AndConvertToRGB635((IntPtr)sourcePointer, width, height, GetMMFPointer(), CurrentModel.Margin, flip);
            }
            else
            {
                ConvertToRGB635((IntPtr)sourcePointer, width, height, GetMMFPointer(), CurrentModel.Margin, flip);
            }
        }
        Draw();
    }
}
