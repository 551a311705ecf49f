/*
 * Implements the bitmap display service for the serial screen on top of ScreenClient.
 * ConnectToScreen discovers ports, opens the requested or first one, switches it on, clears it,
 * and stores the client along with its fixed size. Later calls to Draw, ClearScreen and
 * SetBrightness use that stored client, and CloseDisplay turns the screen off and drops it. Draw
 * reads each frame from a named memory-mapped file through MMFHelper.
 */
using SimHub.BitmapDisplay.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.SerialTSS
{
    public partial class TSSService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ToTSS_565WithDirtyRegions(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, bool flip, IntPtr target, int dirtyRegionSize, IntPtr dirtyRegions);

        private byte[] CopyBitmap = null;
        private byte[] SendBuffer = null;

        public event TouchChangeDelegate TouchChange;

        public event MessageDelegate LoggingMessage;

        private MMFHelper MMFHelper = new MMFHelper();

        /// <summary>
        /// Null until a connection succeeds, and null again after CloseDisplay. IsOpen reports only
        /// this reference, not whether the port is still open.
        /// </summary>
        private ScreenClient OpenedDisplay { get; set; }

        public int DisplayWidth { get; private set; }

        public int DisplayHeight { get; private set; }

        public bool ClearScreen()
        {
            OpenedDisplay.Clear();
            return true;
        }

        public bool IsOpen()
        {
            return OpenedDisplay != null;
        }

        public bool CloseDisplay()
        {
            try
            {
                if (OpenedDisplay != null)
                {
                    OpenedDisplay.ScreenOff();
                    OpenedDisplay.Close();
                }
            }

            catch { }
            finally
            {
                // Cleared in finally, so the service reports itself closed even if switching off
                // or closing the port fails.
                OpenedDisplay = null;
            }

            return true;
        }

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            ConnectionResult res = new ConnectionResult();
            ScreenClient cli = null;
            try
            {
                var ports = ScreenClient.GetDeviceSerialPort();
                // Discovered ports are reported even when no connection is made.
                res.DiscoveredIds.AddRange(ports);

                // A requested screenId is used as the port name without checking it against the
                // discovered list.
                var portname = request.screenId ?? ports.FirstOrDefault();
                if (portname != null)
                {
                    cli = new ScreenClient(portname);

                    cli.ScreenOn();
                    cli.Clear();

                    res.DisplayWidth = ScreenClient.DISPLAY_WIDTH;
                    res.DisplayHeight = ScreenClient.DISPLAY_HEIGHT;
                    this.DisplayWidth = ScreenClient.DISPLAY_WIDTH;
                    this.DisplayHeight = ScreenClient.DISPLAY_HEIGHT;
                    res.DisplayId = portname;
                    res.ExtraInfos = "";

                    // Stored only after ScreenOn and Clear succeed. Any exception leaves
                    // OpenedDisplay as it was, closes the new client, and returns the result
                    // without Connected set to true.
                    this.OpenedDisplay = cli;

                    res.Connected = true;

                    res.ModelName = "Turing Smart Screen";
                }
            }
            catch
            {
                cli?.Close();
            }

            return res;
        }

        public unsafe bool Draw(DrawRequest drawRequest)
        {
            // Uses the size recorded by ConnectToScreen, so a connection must exist before
            // drawing.
            SendBitmap2((IntPtr)MMFHelper.GetPointer(drawRequest.MMFName), drawRequest.FlipDisplay, DisplayWidth, DisplayHeight);

            return true;
        }

        static byte[] CreateWhiteBuffer(int buffersize)
        {
            byte[] intArray = new byte[buffersize];
            for (int i = 0; i < buffersize; i++)
            {
                intArray[i] = 0;
            }

            return intArray;
        }

        public bool PollTouch()
        {
            throw new NotImplementedException();
        }

        public bool SendLeds(Color[] colors)
        {
            throw new NotImplementedException();
        }

        public bool SetBrightness(int brightness)
        {
            brightness = Math.Max(Math.Min(brightness, 255), 0);
            // The value is inverted before sending: a requested brightness of 200 reaches the
            // screen as 55, and 0 as 255.
            OpenedDisplay.SetBrightness(255 - brightness);
            return true;
        }
    }
}
