/*
 * Drives a 480×272 USBD480 touch panel from a dash page that an offscreen browser renders. The
 * caller invokes ShowUSBD480 on each data update, and at most one background frame task runs at a
 * time. That task opens the display when needed, loads the selected dash, sets brightness, sends
 * the browser bitmap (turned 180° when flipping is on) and turns touches into previous or next
 * screen actions. The caller's thread and the frame task share the fields islcdopen,
 * lastdispcount, webBrowser and OpenedDisplay. ClearLCD waits briefly for the task, then blanks
 * and closes the panel. Wrapper holds the native structs and the USBD480_lib.dll imports.
 */
using GameReaderCommon;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interactivity;
using TextBox = System.Windows.Controls.TextBox;
using TaltaZa;
using MahApps.Metro.Controls.Dialogs;
using SimHub.Plugins.OutputPlugins.EditorControls.Flag;
using SimHub.Plugins.OutputPlugins.EditorControls;
using System.Xml.Serialization;
using System.Web;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    /// <summary>
    /// Holds at most one open panel and one offscreen browser; ShowUSBD480 drives frames and
    /// ClearLCD tears both down.
    /// </summary>
    public class USBD480Manager : IDisposable
    {
        /// <summary>
        /// Struct stored after a successful open; methods copy it into a local before passing it by
        /// ref, so native writes during a frame do not alter this stored value.
        /// </summary>
        private Wrapper.DisplayInfo OpenedDisplay { get; set; }
        /// <summary>
        /// Pending frame task, or null when none; ShowUSBD480 starts a new one only after this is
        /// cleared.
        /// </summary>
        public Task USBDTask { get; private set; }        
        /// <summary>
        /// Invoked on every render tick that passes the refresh-rate limit, whether or not a new
        /// picture was drawn.
        /// </summary>
        public Action LedCallback;
        public GraphicalDashPlugin GraphicalDashPlugin { get; set; }

        /// <summary>
        /// Browser whose Bitmap is sent to the panel; the frame task creates it lazily and it is
        /// disposed on close, on a failed frame, or when output stops.
        /// </summary>
        public ICOfflineWebBrowser webBrowser;        
        /// <summary>
        /// Zero-filled buffer of 480×272 pixels at 4 bytes each, drawn before closing or when
        /// leaving a display with the wrong serial.
        /// </summary>
        byte[] blackscreen = new byte[480 * 272 * 4];
        /// <summary>
        /// Reused target for the 180° rotation; its size equals the browser size set in
        /// CreateWebBrowser.
        /// </summary>
        Bitmap CopyBitmap = new Bitmap(480, 272, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

        public USBD480Manager()
        {
            // The event is static, so it keeps this instance referenced until Dispose removes the
            // handler.
            USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
        }

        private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
        {
            // The -1 marker makes ShowUSBD480_Picture call OpenDisplay on the next frame; after a
            // failed scan the count stays at its found value and no further scan happens until
            // this runs.
            lastdispcount = -1;
        }

        private const string KERNEL32 = "Kernel32.dll";
        [DllImport(KERNEL32, EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint length);

        /// <summary>
        /// Returns null while no panel is open.
        /// </summary>
        public Wrapper.DisplayInfo? GetDisplayInfo()
        {
            if (islcdopen) return OpenedDisplay;

            return null;
        }

        public void ClearLCD()
        {
            // Waits at most half a second for a running frame, then drops the reference either way
            // so the next call can start a fresh task.
            if (USBDTask != null)
            {
                USBDTask.Wait(TimeSpan.FromSeconds(0.5));
                USBDTask = null;
            }

            if (islcdopen)
            {
                var disp = OpenedDisplay;
                Wrapper.USBD480_DrawFullScreenBGRA32(ref disp, blackscreen);
                if (GraphicalDashPlugin.Instance.Settings.USBD480PowerOffBacklightOnExit)
                {
                    Wrapper.USBD480_SetBrightness(ref disp, 0);
                }
                Wrapper.USBD480_Close(ref disp);
                islcdopen = false;
                lastdispcount = -1;

                // Errors from disposing the browser are swallowed so they cannot interrupt the
                // shutdown that has already closed the panel.
                try
                {
                    webBrowser?.Dispose();
                }
                catch
                {

                }
                webBrowser = null;
            }
        }

        /// <summary>
        /// Clearing the remembered URL makes LoadCurrentDash load the dash again on the next frame.
        /// </summary>
        public void ForceUSBD480Reload()
        {
            lastLoadedAddress = null;
        }

        /// <summary>
        /// Set by OpenDisplay and cleared on close, on a serial mismatch or on a failed draw.
        /// </summary>
        bool islcdopen;
        DateTime lastlcdtry;

        string lastLoadedAddress;
        DateTime lasttouch;
        DateTime lastBrightnessSet;

        /// <summary>
        /// Consecutive 10 ms polls that found the frame task still running.
        /// </summary>
        int retries = 0;
        /// <summary>
        /// Display count from the last scan, or -1 when a rescan is due.
        /// </summary>
        private int lastdispcount = -1;
        /// <summary>
        /// Last brightness sent; -1 makes the next SetBrightness call send.
        /// </summary>
        int USBD480Luminosity = -1;
        /// <summary>
        /// Starts at construction time, so the first two seconds behave like the pause after an
        /// error.
        /// </summary>
        DateTime lastError = DateTime.Now;
        /// <summary>
        /// Time the last frame task started; while the panel is closed, starts are spaced at least
        /// one second apart.
        /// </summary>
        private DateTime lastAttempt;
        /// <summary>
        /// Serial the caller asked for; null or empty accepts the first display that opens.
        /// </summary>
        private String requestedSerialNumber;

        DateTime lastRender = DateTime.Now;
        public void ShowUSBD480(GameReaderCommon.GameData data, String serialNumber)
        {
            if (USBDTask != null)
            {
                if (!USBDTask.IsFaulted)
                {
                    try
                    {
                        // Each poll blocks for at most 10 ms. After more than 200 timeouts in a
                        // row (2 seconds or more of waiting), the code logs an error, sets
                        // lastError and sets retries to 1. The task reference is kept, and new
                        // frames pause for two seconds.
                        if (!USBDTask.Wait(10))
                        {
                            retries += 1;
                            if (retries > 200)
                            {
                                Logging.Current.Error("USBD480 was not responding");
                                lastError = DateTime.Now;
                                retries = 1;
                            }
                        }
                        else
                        {
                            retries = 0;
                        }
                    }
                    catch
                    {

                    }
                }

                // The task is released only while retries is 0; otherwise the reference stays and
                // blocks the start of new frames below.
                if (retries == 0)
                {
                    USBDTask = null;
                }
            }


            if (GraphicalDashPlugin.Instance.Settings.USBD480Enabled)
            {
                // For two seconds after lastError, as when output is disabled, control falls
                // through to the shutdown path below.
                if ((DateTime.Now - lastError).TotalSeconds > 2)
                {
                    if (USBDTask == null)
                    {
                        // The serial is stored in a field before the task starts because the task
                        // reads it from there.
                        this.requestedSerialNumber = serialNumber;
                        ShowUSBD480_Core(data);
                    }

                    return;
                }
            }

            // A frame task that is still running keeps the screen and browser until it ends.
            if (USBDTask != null)
            {
                return;
            }

            // Reached when output is disabled or during the two-second pause.
            ClearLCD();

            // ClearLCD disposes the browser only if the panel was open; this releases a browser
            // that exists while the panel is closed.
            if (webBrowser != null)
            {
                webBrowser.Dispose();
                webBrowser = null;
            }
        }

        /// <summary>
        /// Turns a 32-bit image by 180° into rotatedBitmap, which must be the same size because
        /// indices are not checked. Pixel (x, y) moves to (w - x, h - y), so on 480×272 (0, 0)
        /// lands at (479, 271) and (10, 5) at (469, 266). Indexing rows by width works because
        /// 32-bit rows need no padding.
        /// </summary>
        private static unsafe void InternalRotateImage(Bitmap originalBitmap, Bitmap rotatedBitmap)
        {
            var newWidth = rotatedBitmap.Width;
            var newHeight = rotatedBitmap.Height;

            var originalWidth = originalBitmap.Width;
            var originalHeight = originalBitmap.Height;

            var w = newWidth - 1;
            var h = newHeight - 1;

            // Both bitmaps are locked in the same 32-bit format, so each pixel is read and written
            // as one int.
            BitmapData sourceData = originalBitmap.LockBits(new Rectangle(0, 0, originalWidth, originalHeight), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            BitmapData targetData = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            int* sourcePointer = (int*)sourceData.Scan0.ToPointer();
            int* targetPointer = (int*)targetData.Scan0.ToPointer();

            for (int y = 0; y < originalHeight; y++)
            {
                var rot = (h - y) * newWidth;

                for (int x = 0; x < originalWidth; x++)
                {
                    var originalIndex = x + y * originalWidth;
                    var targetIndex = w - x + rot;

                    targetPointer[targetIndex] = sourcePointer[originalIndex];
                }
            }

            originalBitmap.UnlockBits(sourceData);
            rotatedBitmap.UnlockBits(targetData);
        }

        private void RotateReport(ref Wrapper.TouchReport tr)
        {
            // Coordinates are mirrored around the 480×272 panel when the picture is flipped.
            // For example, X 100 becomes 380 and Y 72 becomes 200.
            tr.X = (ushort)(480 - tr.X);
            tr.Y = (ushort)(272 - tr.Y);
        }

        /// <summary>
        /// While the panel is closed, a task starts at most once per second, which limits open
        /// attempts; while it is open, every call starts a frame.
        /// </summary>
        void ShowUSBD480_Core(GameData data)
        {
            if (islcdopen || (DateTime.Now - lastAttempt).TotalMilliseconds > 1000)
            {
                lastAttempt = DateTime.Now;

                USBDTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ShowUSBD480_Picture(data);
                    }
                    catch (Exception ex)
                    {
                        // The exception stays inside the task, so the task completes normally;
                        // resetting the luminosity makes the next frame send brightness again.
                        Logging.Current.Error(ex);
                        USBD480Luminosity = -1;
                    }

                });
            }
        }

        /// <summary>
        /// Runs on the frame task. It opens the panel when a rescan is due, checks the serial and
        /// makes sure a browser exists. Once the browser is initialized it loads the dash, then
        /// sets brightness, sends the picture and reads touch, in that order.
        /// </summary>
        void ShowUSBD480_Picture(GameData data)
        {
            if (!islcdopen && lastdispcount == -1)
            {
                OpenDisplay();
            }

            if (islcdopen)
            {
                if (!string.IsNullOrEmpty(requestedSerialNumber))
                {                        
                        // An open panel with another serial is blanked and marked closed, and the
                        // -1 marker makes the next frame scan for the requested display.
                        if (!requestedSerialNumber.Equals(OpenedDisplay.GetSerialNumber()))
                        {
                            var displaydis = OpenedDisplay;
                            Wrapper.USBD480_DrawFullScreenBGRA32(ref displaydis, blackscreen);
                            lastdispcount = -1;
                            islcdopen = false;
                            return;
                        }                    
                }
                if (webBrowser == null)
                {
                    CreateWebBrowser();
                }

                if (webBrowser.IsBrowserInitialized)
                {
                    LoadCurrentDash(data);

                    if (webBrowser.Bitmap != null && islcdopen)
                    {
                        // Local copy, because the native calls take the struct by ref.
                        var disp = OpenedDisplay;
                        SetBrightness(data, disp);
                        SendPicture(disp);
                        GetTouch(disp);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the displays and opens the first one whose serial matches the request, or the
        /// first that opens when no serial is requested. On success it configures touch, stores the
        /// struct and returns. Otherwise islcdopen ends false and lastdispcount holds the found
        /// count, which blocks further scans until something resets it to -1.
        /// </summary>
        void OpenDisplay()
        {
            lastlcdtry = DateTime.Now;

            USBD480Luminosity = -1;

            var count = Wrapper.USBD480_GetNumberOfDisplays();

            // The count is logged only when it differs from the last scan.
            if (count != lastdispcount)
            {
                Logging.Current.InfoFormat("USBD480 : Found {0} display(s)", count);
                lastdispcount = count;
            }
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var disp = GetDisplayConfiguration(i);
                    if (string.IsNullOrEmpty(requestedSerialNumber) || requestedSerialNumber.Equals(disp.GetSerialNumber()))
                    {                    
                        // A result above zero counts as success; passing by ref keeps whatever the
                        // call writes into the struct.
                        islcdopen = Wrapper.USBD480_Open(ref disp, 0) > 0;
                        if (islcdopen)
                        {
                            Logging.Current.InfoFormat("USBD480 : Opened");
                            // The returned copy carries any changes made by the touch call, and
                            // that copy is the one stored.
                            disp = SettouchMode(disp);
                            Logging.Current.InfoFormat("USBD480 : Touch mode configured");

                            OpenedDisplay = disp;
                            Logging.Current.InfoFormat("USBD480 : Connected");
                            lastdispcount = count;
                            return;
                        }
                        else
                        {
                            Logging.Current.InfoFormat("USBD480 : Failed to connect");
                        }                    
                    }                   
                }
                if (!string.IsNullOrEmpty(requestedSerialNumber)) {
                    Logging.Current.InfoFormat("USBD480 : Display with SN {0} not found", requestedSerialNumber);
                }
            }
            islcdopen = false;
            lastdispcount = count;
        }

        /// <summary>
        /// Reads one touch report per frame. A report with Pen 0 and Pressure above 4 counts as a
        /// press, and presses within 300 ms of the last one are ignored. X below 240 triggers the
        /// previous screen and 240 to 479 the next, both through the page's JavaScript client.
        /// </summary>
        void GetTouch(Wrapper.DisplayInfo d)
        {
            if (GraphicalDashPlugin.Instance.Settings.USBD480enableTouch && webBrowser != null)
            {
                var touchReport = new Wrapper.TouchReport { };

                Wrapper.USBD480_GetTouchReport(ref d, ref touchReport);

                // Mirroring first keeps the left/right split aligned with the picture when it is
                // shown rotated.
                if (GraphicalDashPlugin.Instance.Settings.USBD480FlipDisplay)
                {
                    RotateReport(ref touchReport);
                }

                if (touchReport.Pen == 0 && touchReport.Pressure > 4)
                {
                    if ((DateTime.Now - lasttouch).TotalMilliseconds > 300)
                    {
                        if (touchReport.X < 240)
                        {
                            webBrowser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(6, 'PreviousScreen');");
                        }
                        else if (touchReport.X >= 240 && touchReport.X < 480)
                        {
                            webBrowser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(7, 'NextScreen');");
                        }

                        lasttouch = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the browser bitmap when the refresh limit allows and the browser reports a changed
        /// picture. A draw result above zero keeps the panel marked open. Any exception disposes
        /// the browser.
        /// </summary>
        Wrapper.DisplayInfo SendPicture(Wrapper.DisplayInfo disp)
        {
            var bmp = webBrowser.Bitmap;
            BitmapData bmpData = null;
            BitmapData bmpData2 = null;
            try
            {
                // A limit of 60 or more sends on every frame. Below that, the minimum gap is 1000
                // / limit ms: 30 gives 33.3 ms and 10 gives 100 ms. A limit of 0 gives an infinite
                // gap, so nothing is sent.
                if (GraphicalDashPlugin.Instance.Settings.USBD480RefreshRateLimit >= 60 ||
                    (DateTime.Now - lastRender).TotalMilliseconds > 1000.0 / GraphicalDashPlugin.Instance.Settings.USBD480RefreshRateLimit)
                {
                    lastRender = DateTime.Now;

                    // Only changed browser frames are drawn, but the LED callback below still runs
                    // on every passing tick.
                    if (this.webBrowser.IsDirty)
                    {
                        if (!GraphicalDashPlugin.Instance.Settings.USBD480FlipDisplay)
                        {
                            bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                            islcdopen = Wrapper.USBD480_DrawFullScreenBGRA32(ref disp, bmpData.Scan0) > 0;
                        }
                        else
                        {
                            // The flipped path draws CopyBitmap after InternalRotateImage has
                            // filled it with the picture turned 180°.
                            InternalRotateImage(bmp, CopyBitmap);

                            bmpData2 = CopyBitmap.LockBits(new Rectangle(0, 0, webBrowser.Bitmap.Width, webBrowser.Bitmap.Height), ImageLockMode.ReadWrite, webBrowser.Bitmap.PixelFormat);
                            islcdopen = Wrapper.USBD480_DrawFullScreenBGRA32(ref disp, bmpData2.Scan0) > 0;
                        }
                    }
                    if (LedCallback != null)
                        LedCallback();
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                // A failed frame drops the browser. The next frame creates a new one, and
                // CreateWebBrowser clears lastLoadedAddress, so the dash is loaded again.
                webBrowser.Dispose();
                webBrowser = null;
            }
            finally
            {
                // Unlocking runs whether or not drawing succeeded, so the bitmaps can be locked
                // again on the next frame.
                try
                {
                    if (bmpData != null) bmp.UnlockBits(bmpData);
                    if (bmpData2 != null) CopyBitmap.UnlockBits(bmpData2);
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                    webBrowser.Dispose();
                    webBrowser = null;
                }
                
            }
            // A failed draw sets the rescan marker, so the next frame reopens the display.
            if (!islcdopen)
            {
                lastdispcount = -1;
            }
            return disp;
        }

        /// <summary>
        /// Picks the first dash flagged for the panel while a game runs or when the idle dash is
        /// off; otherwise it picks the first dash flagged as idle. The page loads only when its URL
        /// differs from lastLoadedAddress. With no flagged dash, the current page stays.
        /// </summary>
        void LoadCurrentDash(GameData data)
        {
            GraphicalDashItem item;

            if (data.GameRunning || !GraphicalDashPlugin.Instance.Settings.USBD480UseIdleDash)
            {
                item = GraphicalDashPluginList.GraphicalDashPluginListModel.Items.FirstOrDefault(i => i.Parameters.SendToUSBD480);
            }
            else
            {
                item = GraphicalDashPluginList.GraphicalDashPluginListModel.Items.FirstOrDefault(i => i.Parameters.SendToUSBD480Idle);
            }

            if (item != null)
            {
                var url = item.GetLocalAdress();
                if (lastLoadedAddress != url)
                {
                    Logging.Current.InfoFormat("USBD480 : Loading {0}", url);
                    webBrowser.Load(url);
                    webBrowser.Reload();
                    lastLoadedAddress = url;
                }
            }
        }

        /// <summary>
        /// The browser is sized to 480×272 so its bitmap matches the panel and CopyBitmap. Clearing
        /// lastLoadedAddress makes the next LoadCurrentDash load into the new instance.
        /// </summary>
        void CreateWebBrowser()
        {
            Logging.Current.InfoFormat("USBD480 : Creating browser instance");
            webBrowser = COfflineWebBrowserFactory.GetInstance();
            webBrowser.BrowserSettingsWindowlessFrameRate = 60;

            webBrowser.Size = new System.Drawing.Size(480, 272);

            lastLoadedAddress = null;
        }

        /// <summary>
        /// Fills a struct for the display at idx and logs its serial and model with NUL characters
        /// removed.
        /// </summary>
        static Wrapper.DisplayInfo GetDisplayConfiguration(int idx)
        {
            Wrapper.DisplayInfo disp = default(Wrapper.DisplayInfo);
            Wrapper.USBD480_GetDisplayConfiguration((uint)idx, ref disp);
            Logging.Current.InfoFormat("USBD480 : Serial Number " + string.Concat(disp.SerialNumber.Select(j => j == 0 ? "" : j.ToString())) + ", Model " + string.Concat(disp.Name.Select(j => j == 0 ? "" : j.ToString())));
            return disp;
        }

        /// <summary>
        /// The struct arrives by value, so the local copy updated by the ref call is returned for
        /// the caller to keep.
        /// </summary>
        static Wrapper.DisplayInfo SettouchMode(Wrapper.DisplayInfo disp)
        {
            Wrapper.USBD480_SetTouchMode(ref disp, 103);
            return disp;
        }

        /// <summary>
        /// Uses 0 when the power-off-outside-game setting is on and no game runs; otherwise it uses
        /// the configured luminosity.
        /// </summary>
        void SetBrightness(GameData data, Wrapper.DisplayInfo d)
        {
            if (GraphicalDashPlugin.Instance.Settings.USBD480PowerOffwhenNotIngame && !data.GameRunning)
            {
                SetBrightness(d, 0);
            }
            else
            {
                SetBrightness(d, GraphicalDashPlugin.Instance.Settings.USBD480Luminosity);
            }
        }

        /// <summary>
        /// Sends only when the level changes or more than 5 seconds have passed; a steady setting
        /// of 80 is sent once, then again every 5 seconds or so.
        /// </summary>
        void SetBrightness(Wrapper.DisplayInfo d, int brightness)
        {
            if ((USBD480Luminosity != brightness) || (DateTime.Now - lastBrightnessSet).TotalSeconds > 5)
            {
                lastBrightnessSet = DateTime.Now;
                Wrapper.USBD480_SetBrightness(ref d, (uint)brightness);
                USBD480Luminosity = brightness;
            }
        }

        /// <summary>
        /// Only detaches the device-change handler; ClearLCD is what closes the panel and the
        /// browser.
        /// </summary>
        public void Dispose()
        {
            USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
        }

        internal void ForceDashReload()
        {
            this.lastLoadedAddress = null;
        }
    }

    /// <summary>
    /// Native imports from USBD480_lib.dll. The structs are marshalled field by field, so their
    /// field order, types and array sizes must match the native layout.
    /// </summary>
    public static class Wrapper
    {

        public struct DisplayInfo
        {
            public uint Width;
            public uint Height;
            public uint PixelFormat;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] SerialNumber;
            public uint Handle;
            public uint Version;

            /// <summary>
            /// NUL characters are dropped wherever they appear; a 16-slot serial with 8 used slots
            /// yields an 8-character string.
            /// </summary>
            public string GetSerialNumber()
            {
                return string.Concat(SerialNumber.Select(j => j == 0 ? "" : j.ToString()));
            }
            public string GetName()
            {
                return string.Concat(Name.Select(j => j == 0 ? "" : j.ToString()));
            }
        }

        public struct TouchReport
        {
            public ushort X;
            public ushort Y;
            public ushort Z1;
            public ushort Z2;
            public byte Pen;
            public byte Pressure;
            /// <summary>
            /// Present for layout only; nothing here reads it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] byte[] Reserved;
        }

        /// <summary>
        /// Pixel format codes for DrawRect and DrawLine, numbered from 0 in declaration order.
        /// </summary>
        public enum PIXEL_FORMAT
        {
            PF_1BPP,
            PF_1BPP_DS, 
            PF_2BPP, 
            PF_4BPP,
            PF_8BPP,
            PF_16BPP_RGB565,
            PF_16BPP_BGR565,
            PF_32BPP, 
            PF_RGB565, 
            PF_BGR565, 
            PF_RGBA32, 
            PF_BGRA32 
        }

        const string DLL_NAME = "USBD480_lib.dll";

        [DllImport(DLL_NAME)]
        public static extern int USBD480_GetNumberOfDisplays();

        [DllImport(DLL_NAME)]
        public static extern int USBD480_GetDisplayConfiguration(uint index, ref DisplayInfo di);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_SetTouchMode(ref DisplayInfo di, uint touchMode);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_GetTouchPosition(ref DisplayInfo di, ref uint x, ref uint y);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_GetTouchReport(ref DisplayInfo di, ref TouchReport touch);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_Open(ref DisplayInfo di, uint flags);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_Close(ref DisplayInfo di);

        /// <summary>
        /// Overloads differ only in how the frame buffer is passed. The runtime marshals arrays,
        /// while an IntPtr must point at memory that stays locked for the call, as SendPicture does
        /// with LockBits.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, uint[] fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, byte[] fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, IntPtr fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreen(ref DisplayInfo di, byte[] fb);
        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreen(ref DisplayInfo di, IntPtr fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, UInt32[] fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, byte[] fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, IntPtr fb);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawRect(ref DisplayInfo di, UInt32[] fb,
                                                        UInt32 x, UInt32 y, UInt32 width, UInt32 height, PIXEL_FORMAT pf);

        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawRect(ref DisplayInfo di, IntPtr fb,
                                                        UInt32 x, UInt32 y, UInt32 width, UInt32 height, PIXEL_FORMAT pf);


        [DllImport(DLL_NAME)]
        public static extern int USBD480_DrawLine(ref DisplayInfo di, UInt32[] fb,
                                                        UInt32 pos, UInt32 size, PIXEL_FORMAT pf);

        /// <summary>
        /// SetBrightness and ClearLCD each pass their own copy of the struct here.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int USBD480_SetBrightness(ref DisplayInfo di, UInt32 brightness);

    }
}
