/*
 * Drives a 480x272 USBD480 panel and its LED manager through the native Wrapper calls, as one
 * concrete BitmapDisplayBase. OpenDisplay counts the connected displays, can match one by serial
 * number, opens it and stores its DisplayInfo. That field is the state every other override reads,
 * and CloseDisplay clears it along with the LED manager and the logged display count. Frames go
 * out as full-screen BGRA32 buffers, either straight from the caller's bitmap or, when flipped,
 * after a 180° turn into a reused scratch bitmap.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480ManagerEx : BitmapDisplayBase<USBD480Settings>, IDisposable
    {
        /// <summary>
        /// Null while no display is open; IsLCDOpen tests it, while ClearScreen, GetTouchPoint,
        /// SendBitmap and SetBrightness read its Value and so need an open display.
        /// </summary>
        private Wrapper.DisplayInfo? DisplayInfo = null;
        /// <summary>
        /// When null, SendLeds closes the LED manager instead of showing colours.
        /// </summary>
        private Func<Color[]> ledsData;

        /// <summary>
        /// Returns false only for the one model name; a null info returns true.
        /// </summary>
        private bool IsTouchAllowed(Wrapper.DisplayInfo? di)
        {
            if (di != null)
            {
                //for some reason, secondary mode cannot write on cat head
                if (di.Value.GetName() == "USBD480-SC-SRH")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Created in OpenDisplay once a display opens and dropped in CloseDisplay; SendLeds calls
        /// it directly, so it needs a successful OpenDisplay.
        /// </summary>
        public GForceLCDProLedsManager GForceLCDProLedsManager { get; private set; } = null;

        /// <summary>
        /// 480 * 272 pixels at 4 bytes each gives 522240 zero bytes, which ClearScreen sends as a
        /// black frame.
        /// </summary>
        private byte[] blackscreen = new byte[480 * 272 * 4];

        /// <summary>
        /// Scratch target reused by every flipped frame; it has the panel size, which the 180°
        /// mapping in InternalRotateImage needs.
        /// </summary>
        Bitmap CopyBitmap = new Bitmap(480, 272, PixelFormat.Format32bppPArgb);

        public USBD480ManagerEx(USBD480Settings settings) : base(480, 272, "USBD480", settings, 300, 60)
        {
        }

        /// <summary>
        /// -1 makes the first OpenDisplay log the count; CloseDisplay sets it back so the count is
        /// logged again.
        /// </summary>
        private int lastNumberOfDisplays = -1;

        public void SetLedsData(Func<Color[]> ledsData) => this.ledsData = ledsData;

        protected override void ClearScreen()
        {
            // A nullable's Value is a property and cannot be passed by ref, so the wrapper gets
            // this local copy.
            var localDisplayInfo = DisplayInfo.Value;
            Wrapper.USBD480_DrawFullScreenBGRA32(ref localDisplayInfo, blackscreen);
        }

        protected override void CloseDisplay()
        {
            if (DisplayInfo != null)
            {
                var localDisplayInfo = DisplayInfo.Value;
                Wrapper.USBD480_Close(ref localDisplayInfo);
                DisplayInfo = null;
            }
            GForceLCDProLedsManager?.Close();
            GForceLCDProLedsManager = null;
            lastNumberOfDisplays = -1;
        }

        protected override Point? GetTouchPoint()
        {
            if (IsTouchAllowed(DisplayInfo))
            {
                var localDisplayInfo = DisplayInfo.Value;
                Wrapper.TouchReport touchReport = new Wrapper.TouchReport();
                Wrapper.USBD480_GetTouchReport(ref localDisplayInfo, ref touchReport);
                // A point is returned only when Pen is 0 and Pressure is above 4, so a pressure of
                // 4 returns null.
                if ((touchReport.Pen == 0) && (touchReport.Pressure > 4))
                {
                    return new Point((int)touchReport.X, (int)touchReport.Y);
                }
            }
            return null;
        }

        protected override bool IsLCDOpen() => DisplayInfo != null;

        protected override void OpenDisplay()
        {
            var numberOfConnectedDisplays = Wrapper.USBD480_GetNumberOfDisplays();
            // Logging only on change keeps repeated open attempts with the same count out of the
            // log.
            if (lastNumberOfDisplays != numberOfConnectedDisplays)
                Logging.Current.InfoFormat("USBD480 : Found {0} display(s)", numberOfConnectedDisplays);
            lastNumberOfDisplays = numberOfConnectedDisplays;

            if (numberOfConnectedDisplays > 0)
            {
                for (uint displayIndex = 0; displayIndex < numberOfConnectedDisplays; displayIndex++)
                {
                    var currentDisplayInfo = GetDisplayConfiguration((int)displayIndex);

                    // The serial filter applies only when AttachToSpecificId is set and
                    // RequestedId is not blank; otherwise the first display is taken.
                    if (Settings.AttachToSpecificId && !string.IsNullOrWhiteSpace(Settings.RequestedId))
                    {
                        if (currentDisplayInfo.GetSerialNumber() != Settings.RequestedId)
                        {
                            continue;
                        }
                    }

                    // check throws on zero or less, leaving OpenDisplay with DisplayInfo still
                    // null.
                    check(Wrapper.USBD480_Open(ref currentDisplayInfo, 0));
                    if (!IsTouchAllowed(currentDisplayInfo))
                        Settings.EnableTouch = false;

                    // Failing to set the touch mode turns touch off in Settings, but the display
                    // still opens.
                    var result = Wrapper.USBD480_SetTouchMode(ref currentDisplayInfo, 0x67u);
                    if (result <= 0)
                    {
                        Settings.EnableTouch = false;
                    }

                    DisplayInfo = currentDisplayInfo;
                    GForceLCDProLedsManager = new GForceLCDProLedsManager();
                    // Only one display is opened per call.
                    break;
                }
            }
        }

        protected override void SendLeds()
        {            
            if (ledsData != null)            
                GForceLCDProLedsManager.Display(ledsData);
            else
                GForceLCDProLedsManager.Close();
        }

        protected override void SendBitmap(Bitmap bmp, bool flipDisplay)
        {
            var localDisplayInfo = DisplayInfo.Value;
            if (!flipDisplay)
            {
                // The caller's bits go out unconverted, in the bitmap's own pixel format.
                var source = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                try
                {
                    check(Wrapper.USBD480_DrawFullScreenBGRA32(ref localDisplayInfo, source.Scan0));
                }
                finally
                {
                    bmp.UnlockBits(source);
                }                
            }
            else
            {
                // The 180° copy into CopyBitmap also converts the frame to 32bppPArgb.
                InternalRotateImage(bmp, CopyBitmap);

                var source = CopyBitmap.LockBits(new Rectangle(0, 0, CopyBitmap.Width, CopyBitmap.Height), ImageLockMode.ReadWrite, CopyBitmap.PixelFormat);
                try
                {
                    check(Wrapper.USBD480_DrawFullScreenBGRA32(ref localDisplayInfo, source.Scan0));
                }
                finally
                {
                    CopyBitmap.UnlockBits(source);
                }
            }
        }

        internal bool IsLedsConnected()
        {
            // False when no LED manager exists.
            return GForceLCDProLedsManager?.IsConnected() == true;
        }

        protected override void SetBrightness(int brightness)
        {
            var localDisplayInfo = DisplayInfo.Value;
            Wrapper.USBD480_SetBrightness(ref localDisplayInfo, (uint)brightness);
        }

        private static Wrapper.DisplayInfo GetDisplayConfiguration(int idx)
        {
            Wrapper.DisplayInfo result = new Wrapper.DisplayInfo();
            Wrapper.USBD480_GetDisplayConfiguration((uint)idx, ref result);
            // Zero elements are dropped from the serial number and the name before logging.
            Logging.Current.InfoFormat($"USBD480 : Serial Number {string.Concat(result.SerialNumber.Select(j => j == 0 ? "" : j.ToString()))}, Model {string.Concat(result.Name.Select(j => j == 0 ? "" : j.ToString()))}");
            return result;
        }

        /// <summary>
        /// Unlike the DALRATRA check, a result of zero also counts as a failure here.
        /// </summary>
        private void check(int result)
        {
            if (result <= 0)
            {
                throw new Exception("USBD480 Exception" + result.ToString());
            }
        }

        private static unsafe void InternalRotateImage(Bitmap originalBitmap, Bitmap rotatedBitmap)
        {
            var rotatedBitmapWidth = rotatedBitmap.Width;
            var rotatedBitmapHeight = rotatedBitmap.Height;
            var originalBitmapWidth = originalBitmap.Width;
            var originalBitmapHeight = originalBitmap.Height;

            var rotatedBitmapWidthM1 = rotatedBitmapWidth - 1;
            var rotatedBitmapHeightM1 = rotatedBitmapHeight - 1;

            var originalBitmapData = originalBitmap.LockBits(new Rectangle(0, 0, originalBitmapWidth, originalBitmapHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            var rotatedBitmapData = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);

            var originalPtr = (int*)originalBitmapData.Scan0.ToPointer();
            var rotatedPtr = (int*)rotatedBitmapData.Scan0.ToPointer();

            // The code below computes the following formula,
            // with the row part (rotatedBitmapHeightM1 - y) * rotatedBitmapWidth taken once per row :
            // var targetIndex = rotatedBitmapWidthM1 - x +  (rotatedBitmapHeightM1 - y) * rotatedBitmapWidth;

            for (var y = 0; y < originalBitmapHeight; y++)
            {
                // Target row offset for source row y; for 480x272, y = 0 gives 271 * 480, so (0,0)
                // goes to 130559 and (479,271) to 0.
                var y2 = (rotatedBitmapHeightM1 - y) * rotatedBitmapWidth;
                for (var x = 0; x < originalBitmapWidth; x++)
                {
                    var sourceIndex = x + (y * originalBitmapWidth);
                    var targetIndex = rotatedBitmapWidthM1 - x + y2;
                    rotatedPtr[targetIndex] = originalPtr[sourceIndex];
                }
            }

            originalBitmap.UnlockBits(originalBitmapData);
            rotatedBitmap.UnlockBits(rotatedBitmapData);
        }
    }
}
