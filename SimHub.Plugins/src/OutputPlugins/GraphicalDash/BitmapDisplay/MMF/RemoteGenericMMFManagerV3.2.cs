/*
 * Generic manager that sizes frames from the connected model's render width and height and writes
 * them, four bytes per pixel, into the shared buffer with SetMMFContent before each Draw. It
 * reports the settings' SubFamilyId as its hardware family and sends the hardware LED count with
 * each connection request. When the shared ConnectionNotifier is signalled, it calls
 * ResetConnectionAttempt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SimHub.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;

public class RemoteGenericMMFManagerV3 : RemoteDisplayManagerBase<GenericMMFServiceV3, GenericMMFSettingsV3,GenericMMFServiceV3Info>
{
    public RemoteGenericMMFManagerV3(GenericMMFSettingsV3 settings) : base(800, 480, "MMFV3", settings, 300, 60)
    {
        System.Windows.WeakEventManager<ConnectionNotifier, EventArgs>.AddHandler(ConnectionNotifier.GetInstance(), "ConnectionRequested", ConnectionRequested);
    }
    protected override string GetHardwareFamilyId()
    {
        // The family ID comes from the settings, not from the connected model.
        return Settings.SubFamilyId;
    }
    public override Dictionary<string, object> GetExtraConnectionRequestParameters()
    {
        return new Dictionary<string, object>
        {
            { "LEDsCount", (Settings as GenericMMFSettingsV3).HardwareLEDs },
        };
    }
    private void ConnectionRequested(object sender, EventArgs e)
    {
        // Runs on the notifier's background thread, not on the UI thread.
        ResetConnectionAttempt();
    }

    protected override bool PollTouch => true;

    public override int GetBufferSize(GenericMMFServiceV3Info displayinfo)
    {
        // Example: a 480 by 272 render size gives 480 × 272 × 4 = 522,240 bytes.
        return displayinfo.RenderWidth*displayinfo.RenderHeight*4;
    }

    protected override Size GetCurrentSize(GenericMMFServiceV3Info CurrentModel)
    {
        return new Size(CurrentModel.RenderWidth,CurrentModel.RenderHeight);
    }

    public override TouchMode? ForcedTouchMode {
        get
        {
            // 1 selects Simplified, 2 selects Regular, and any other value returns null.
            switch (CurrentModel.TouchMode)
            {
                case 1: return TouchMode.Simplified;
                case 2: return TouchMode.Regular;
                default: return null;
            }
        } }
    public override bool EnableTouchTraces => CurrentModel.TouchTraces;

    protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
    {
        fixed (byte* sourcePointer = bmp)
        {
            SetMMFContent((IntPtr)sourcePointer, width * height * 4);
        }

        Draw();
    }
}
