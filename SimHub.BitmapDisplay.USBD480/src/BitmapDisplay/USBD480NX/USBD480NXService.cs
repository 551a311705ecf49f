/*
 * Drives one USBD480 NX display through WrapperNX. ConnectToScreen scans the attached screens,
 * opens one and stores its DisplayInfoNX in CurrentDisplayInfo. ClearScreen, Draw, SendLeds and
 * SetBrightness dereference that value with .Value, as PollTouch does when touch is allowed, so
 * they throw until a connect succeeds and again after CloseDisplay. Draw sends a BGRA32 frame read
 * from shared memory, SendLeds sends only changed RGB bytes, and PollTouch turns touch reports
 * into press and release events. A named mutex per serial is taken at connect and released in
 * CloseDisplay.
 */
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.WrapperNX;
using System;
using System.Drawing;
using System.Threading;
using static TaltaZa.Extensions.LinqExtensions;

#pragma warning disable CS1591

namespace SimHub.BitmapDisplay.USBD480NX
{
    public class USBD480NXService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        /// <summary>
        /// Null means no display is open; it is set only after a successful open inside
        /// ConnectToScreen.
        /// </summary>
        DisplayInfoNX? CurrentDisplayInfo = null;
        public  bool NoPicture() => true;
        /// <summary>
        /// Set at connect; while false, PollTouch reads nothing and raises no events.
        /// </summary>
        bool touchAllowed = false;
        
        MMFHelper MMFHelper = new MMFHelper();

        /// <summary>
        /// Remembers that the previous poll reported a press, so the release event is raised once.
        /// </summary>
        bool wasPressed = false;
        public LEDInfo CurrentLedsInfo { get; private set; }

        /// <summary>
        /// Holds the last RGB bytes sent, three per LED, so SendLeds can skip unchanged frames.
        /// </summary>
        byte[] ledsBuffer;

        int lastDisplayNumber { get; set; }




        public bool ClearScreen()
        {
            var i = CurrentDisplayInfo!.Value;
            // Four bytes per pixel, so a 480x272 screen needs 522,240 bytes; the new array is
            // zero-filled and reused while the size stays the same.
            if (blackscreen.Length != CurrentDisplayInfo.Value.Width * CurrentDisplayInfo.Value.Height * 4)
            {                
                blackscreen = new byte[CurrentDisplayInfo.Value.Width * CurrentDisplayInfo.Value.Height * 4];
            }

            WrapperNX.Check(WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref i,  blackscreen));
            
            return true;
        }

        /// <summary>
        /// Scans the attached displays (under the scan mutex) and opens the one whose serial is
        /// request.screenId, or the first free one when it is null; each opened display is owned
        /// through a mutex named after its serial until CloseDisplay.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            var result = new ConnectionResult();
            NXScanHelper.EnumerateScreens((displayInfoExt, index) =>
            {
                var info = displayInfoExt.Info;
                var serial = info.GetSerialNumber();
                result.DiscoveredIds.Add(serial);
                // Every serial is still added to DiscoveredIds, but the first display opened wins,
                // and a requested screenId skips all other serials.
                if (CurrentDisplayInfo.HasValue || (request.screenId != null && request.screenId != serial))
                {
                    return;
                }
                // The mutex is keyed by serial so a display is held by one owner; if it stays busy
                // for 500 ms it is released and this serial is skipped.
                MutexHelper.ForceCreateSharableMutex("USBD480NX" + serial);
                if (!MutexHelper.WaitForMutex(500))
                {
                    Log("Port was busy " + serial);
                    MutexHelper.ReleaseMutex();
                    return;
                }
                try
                {
                    // Check throws on a failing call, which lands in the catch below, where the
                    // mutex is released and CurrentDisplayInfo stays null.
                    WrapperNX.Check(WrapperNX.USBD480NX_Open(ref info, 0));
                    touchAllowed = WrapperNX.IsTouchAllowed(info);
                    WrapperNX.USBD480NX_SetTouchMode(ref info, touchAllowed ? 1u : 0u);
                    var ledInfo = new LEDInfo();
                    WrapperNX.USBD480NX_GetLEDConfiguration(ref info, ref ledInfo);
                    CurrentLedsInfo = ledInfo;
                    ledsBuffer = new byte[ledInfo.BufferSize];
                    lastDisplayNumber = index;
                    CurrentDisplayInfo = info;

                    result.Connected = true;
                    result.DisplayId = serial;
                    result.DisplayWidth = (int)info.Width;
                    result.DisplayHeight = (int)info.Height;
                    // Each LED takes three bytes, so a 30-byte buffer reports 10 LEDs.
                    result.AvailableLedCount = (int)(ledInfo.BufferSize / 3);
                    result.ModelName = info.GetName();
                    result.ExtraInfos = JsonConvert.SerializeObject(new { info.Width, info.Height, info.Version, ledInfo.BufferSize });
                }
                catch (Exception e)
                {
                    Log("Could not open " + serial + " : " + e.Message);
                    MutexHelper.ReleaseMutex();
                }
            });
            return result;
        }

        public bool IsOpen() => CurrentDisplayInfo.HasValue;
        
        


        public bool CloseDisplay()
        {
            try
            {
                // The mutex is released first; the finally block clears CurrentDisplayInfo even if
                // switching touch off throws, and the method returns true either way.
                MutexHelper.ReleaseMutex();
                if (CurrentDisplayInfo.HasValue)
                {
                    var i = CurrentDisplayInfo.Value;
                    WrapperNX.USBD480NX_SetTouchMode(ref i, 0); // turn off touch
                    CurrentDisplayInfo = null;
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
            finally
            {
                CurrentDisplayInfo = null;                
            }

            return true;
        }
        /// <summary>
        /// Starts at 4 bytes so the first ClearScreen always allocates a buffer sized to the
        /// screen.
        /// </summary>
        byte[] blackscreen = new byte[4];
        public bool Draw(DrawRequest drawRequest)
        {
                       
            unsafe
            {
                // The frame is read straight from the memory-mapped file named in the request; no
                // copy is made here.
                var pointer = MMFHelper.GetPointer(drawRequest.MMFName);
                var i = CurrentDisplayInfo!.Value;
                                               
                try
                {                    
                    WrapperNX.Check(WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref i, (IntPtr)pointer));
                }
                catch (Exception)
                {
                    // A failed draw is retried once after 100 ms; a second failure propagates to
                    // the caller.
                    Thread.Sleep(100);
                    WrapperNX.Check(WrapperNX.USBD480NX_DrawFullScreenBGRA32(ref i, (IntPtr)pointer));
                }
            }
            return true;
        }

        

        public bool PollTouch()
        {
            try
            {
                if (touchAllowed)
                {
                    var i = CurrentDisplayInfo!.Value;
                    TouchReport report = default(TouchReport);
                    WrapperNX.USBD480NX_GetTouchReport(ref i, ref report);
                    // Each poll with pen 0 and pressure above 4 raises a Press at the reported X
                    // and Y with point id 0; the first poll after that without a press raises the
                    // empty event once.
                    if (report.Pen == 0 && report.Pressure > 4)
                    {
                        wasPressed = true;
                        RaiseTouchPointsChanged(new BitmapTouchPoint(0, new Point(report.X, report.Y), BitmapTouchPointState.Press));

                    }
                    else if (wasPressed)
                    {
                        wasPressed = false;
                        RaiseTouchPointsChanged();
                    }
                }
               
            }
            catch (Exception ex)
            {
                Logging.Current.Info("Touch thread unexpextectedly exited " + ex.ToString());
                // The error is logged and rethrown, so the caller's touch loop sees the failure.
                throw;
            }
            return true;
        }




        public bool SendLeds(Color[] colors)
        {
            uint size = CurrentLedsInfo.BufferSize;

            // Reallocation clears the cache, so every byte that is not zero counts as changed on
            // the next pass.
            if (ledsBuffer.Length != size)
            {
                ledsBuffer = new byte[size];
            }

            int maxLeds = (int)(CurrentLedsInfo.BufferSize / 3);

            var i = CurrentDisplayInfo!.Value;

            bool changed = false;

            for (int l = 0; l < maxLeds; l++)
            {
                // Indexes past the array get Color.Black, and colors beyond maxLeds are ignored.
                var color = colors.ItemAtIndexOrDefault(l, Color.Black);
                // LED l uses bytes 3l to 3l+2 as R, G, B; LED 2 writes bytes 6, 7 and 8.
                int index = l * 3;

                changed |= SetBuffer(index, color.R);
                changed |= SetBuffer(index + 1, color.G);
                changed |= SetBuffer(index + 2, color.B);
            }
            // Nothing is sent to the device when no byte changed since the last call.
            if (changed)

                WrapperNX.Check(WrapperNX.USBD480NX_UpdateLEDs(ref i, ledsBuffer, 255));
            return true;
        }

        bool SetBuffer(int index, byte value)
        {
            // Indexes outside the buffer are ignored; the method returns true only when it
            // actually wrote a new value.
            if (ledsBuffer.Length > index && ledsBuffer[index] != value)
            {
                ledsBuffer[index] = value;
                return true;
            }
            return false;
        }

        public bool SetBrightness(int brightness)
        {
            var i = CurrentDisplayInfo!.Value;
            // The int is cast to uint unchecked, so a negative value arrives as a large number.
            WrapperNX.Check(WrapperNX.USBD480NX_SetBrightness(ref i, (uint)brightness));
            return true;
        }
    }
}
