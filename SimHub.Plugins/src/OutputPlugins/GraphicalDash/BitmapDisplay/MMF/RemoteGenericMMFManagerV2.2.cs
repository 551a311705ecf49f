/*
 * Generic manager that takes its frame size from the connected model's render width and height and
 * copies frames, four bytes per pixel, into the shared buffer before each Draw. It subscribes to
 * the shared ConnectionNotifier, so a signal from another process resets its connection attempt.
 * It polls touch and lets the model force a touch mode.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;

public class RemoteGenericMMFManagerV2 : RemoteDisplayManagerBase<GenericMMFServiceV2, GenericMMFSettingsV2,GenericMMFServiceV2Info>
{
    public RemoteGenericMMFManagerV2(GenericMMFSettingsV2 settings) : base(800, 480, "MMFV2", settings, 300, 25)
    {
        // The weak subscription lets this manager be garbage-collected even though the static
        // notifier instance keeps living.
        System.Windows.WeakEventManager<ConnectionNotifier, EventArgs>.AddHandler(ConnectionNotifier.GetInstance(), "ConnectionRequested", ConnectionRequested);
    }

    private void ConnectionRequested(object sender, EventArgs e)
    {
        ResetConnectionAttempt();
    }

    protected override bool PollTouch => true;

    public override int GetBufferSize(GenericMMFServiceV2Info displayinfo)
    {
        // Example: a 1024 by 600 render size needs 1024 × 600 × 4 = 2,457,600 bytes.
        return displayinfo.RenderWidth*displayinfo.RenderHeight*4;
    }

    protected override Size GetCurrentSize(GenericMMFServiceV2Info CurrentModel)
    {
        return new Size(CurrentModel.RenderWidth,CurrentModel.RenderHeight);
    }

    public override TouchMode? ForcedTouchMode {
        get
        {
            // 1 selects Simplified, 2 selects Regular, and any other value, such as 0, returns
            // null.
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
