using System;
using System.Drawing;
using System.Threading;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.USBD480;

namespace SimHub.BitmapDisplay.USBD480
{
    /// <summary>
    /// The classic USBD480 screen (480x272, touch, no LEDs) through the USBD480 library (Wrapper); the same
    /// steps as USBD480NXService: scan, open the wanted serial under its mutex, draw BGRA32 frames from shared memory.
    /// </summary>
    public class USBD480Service : BitmapDisplayServiceBase
    {
        private Wrapper.DisplayInfo? currentDisplayInfo;
        private readonly MMFHelper mmfHelper = new MMFHelper();
        /// <summary>
        /// This is only a starting size; ClearScreen reallocates it to width*height*4 bytes. For
        /// 480x272 that is 522,240 bytes.
        /// </summary>
        private byte[] blackscreen = new byte[4];
        private bool wasPressed;

        public override bool NoPicture() => true;

        public override bool IsOpen() => currentDisplayInfo.HasValue;

        public override ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            var result = new ConnectionResult();
            int count = Wrapper.USBD480_GetNumberOfDisplays();
            // The scan stops at the first display that opens. Earlier displays are already in
            // DiscoveredIds, but later ones are never read.
            for (uint index = 0; index < count && !currentDisplayInfo.HasValue; index++)
            {
                var info = new Wrapper.DisplayInfo();
                // A configuration result of zero or below skips the index, and the display is then
                // not listed as discovered.
                if (Wrapper.USBD480_GetDisplayConfiguration(index, ref info) <= 0)
                    continue;
                var serial = info.GetSerialNumber();
                result.DiscoveredIds.Add(serial);
                // A null screenId takes the first display that opens successfully.
                if (request.screenId != null && request.screenId != serial)
                    continue;
                // The mutex is named after the serial, so another process cannot drive the same
                // screen. The wait gives up after 500 ms.
                MutexHelper.ForceCreateSharableMutex("USBD480" + serial);
                if (!MutexHelper.WaitForMutex(500))
                {
                    Log("Port was busy " + serial);
                    MutexHelper.ReleaseMutex();
                    continue;
                }
                try
                {
                    WrapperNX.Check(Wrapper.USBD480_Open(ref info, 0));
                    Wrapper.USBD480_SetTouchMode(ref info, 1);
                    currentDisplayInfo = info;
                    result.Connected = true;
                    result.DisplayId = serial;
                    result.DisplayWidth = (int)info.Width;
                    result.DisplayHeight = (int)info.Height;
                    result.ModelName = new string(info.Name).TrimEnd('\0');
                    result.ExtraInfos = JsonConvert.SerializeObject(new { info.Width, info.Height, info.Version });
                }
                catch (Exception e)
                {
                    Log("Could not open " + serial + " : " + e.Message);
                    // Releasing the mutex here keeps a failed open from holding the lock while the
                    // loop tries the next index.
                    MutexHelper.ReleaseMutex();
                }
            }
            return result;
        }

        public override bool CloseDisplay()
        {
            try
            {
                // The mutex is released before the device calls, so it is freed even if closing
                // throws. The finally block clears the info, so IsOpen is false after any outcome.
                MutexHelper.ReleaseMutex();
                if (currentDisplayInfo.HasValue)
                {
                    var i = currentDisplayInfo.Value;
                    Wrapper.USBD480_SetTouchMode(ref i, 0);
                    Wrapper.USBD480_Close(ref i);
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            finally
            {
                currentDisplayInfo = null;
            }
            return true;
        }

        public override bool ClearScreen()
        {
            // Value throws when no display is open. ClearScreen, Draw, PollTouch and SetBrightness
            // all require ConnectToScreen to have succeeded first.
            var i = currentDisplayInfo.Value;
            if (blackscreen.Length != i.Width * i.Height * 4)
                blackscreen = new byte[i.Width * i.Height * 4];
            WrapperNX.Check(Wrapper.USBD480_DrawFullScreenBGRA32(ref i, blackscreen));
            return true;
        }

        public override unsafe bool Draw(DrawRequest drawRequest)
        {
            // The mapped memory must hold a full BGRA32 frame of width*height*4 bytes, because the
            // whole screen is read from this pointer.
            var pointer = (IntPtr)mmfHelper.GetPointer(drawRequest.MMFName);
            var i = currentDisplayInfo.Value;
            try
            {
                WrapperNX.Check(Wrapper.USBD480_DrawFullScreenBGRA32(ref i, pointer));
            }
            catch (Exception)
            {
                // One retry after a pause; a second failure reaches the caller.
                Thread.Sleep(100);
                WrapperNX.Check(Wrapper.USBD480_DrawFullScreenBGRA32(ref i, pointer));
            }
            return true;
        }

        public override bool PollTouch()
        {
            var i = currentDisplayInfo.Value;
            var report = default(Wrapper.TouchReport);
            Wrapper.USBD480_GetTouchReport(ref i, ref report);
            // Pen 0 with pressure above 4 is a press, raised on each poll while held.
            if (report.Pen == 0 && report.Pressure > 4)
            {
                wasPressed = true;
                RaiseTouchPointsChanged(new BitmapTouchPoint(0, new Point(report.X, report.Y), BitmapTouchPointState.Press));
            }
            else if (wasPressed)
            {
                // An empty change is raised once, on the first poll after the pen lifts, and not
                // on later idle polls.
                wasPressed = false;
                RaiseTouchPointsChanged();
            }
            return true;
        }

        /// <summary>The classic screen has no LEDs.</summary>
        public override bool SendLeds(Color[] colors) => false;

        public override bool SetBrightness(int brightness)
        {
            var i = currentDisplayInfo.Value;
            // A negative brightness becomes a large unsigned value in this cast; for example, -1
            // gives 4294967295.
            WrapperNX.Check(Wrapper.USBD480_SetBrightness(ref i, (uint)brightness));
            return true;
        }
    }
}
