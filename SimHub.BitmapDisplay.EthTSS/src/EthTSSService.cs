/*
 * Drives a 1024×600 Ethernet-connected display through LcdDev, sending each full frame taken from
 * a named memory-mapped region. ConnectToScreen must succeed first: it runs the device's
 * connection setup, then sends brightness, socket-timeout, clip, app and video commands with 100
 * ms pauses, and only then reports the screen as connected. Draw copies one frame into a reused
 * buffer and streams it. Clearing, touch and brightness calls only return true, and LED output is
 * not supported.
 */
using SimHub.BitmapDisplay.Core;
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;


namespace SimHub.BitmapDisplay.EthTSS
{
    public class EthTSSService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService
    {
        private LcdDev lcdDev;
        MMFHelper MMFHelper = new MMFHelper();
        /// <summary>
        /// One frame at 4 bytes per pixel, 1024 × 600 × 4 = 2,457,600 bytes, reused by every Draw
        /// call.
        /// </summary>
        private byte[] frameBuffer = new byte[1024 * 600 * 4];

        public event TouchChangeDelegate TouchChange;

        public event MessageDelegate LoggingMessage;

        public bool ClearScreen() { return true; }

        public bool CloseDisplay() { lcdDev?.Close(); lcdDev = null; return true ; }

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            LcdDev dev = new LcdDev();
            if (dev.Init(3))
            {
                lcdDev = dev;
                lcdDev.SetBrightness(100);
                Thread.Sleep(100);
                lcdDev.SetSocketTimeout(30);
                Thread.Sleep(100);
                lcdDev.DelCips();
                Thread.Sleep(100);
                lcdDev.StopApp();
                Thread.Sleep(100);
                lcdDev.StopVideoPlay();
                Thread.Sleep(100);

                Thread.Sleep(100);
                //{1, 2, 0, 3, 0, 0, 0, 0, chs_ips_7inch}
                return new ConnectionResult() { Connected = true, DisplayHeight = 600, DisplayWidth = 1024, ExtraInfos = "", ModelName = "TSS ETH 7inch" };
            }
            // On the failure path this returns a ConnectionResult with no properties set.
            return new ConnectionResult();
        }
        unsafe public bool Draw(DrawRequest drawRequest)
        {
            // lcdDev is set only after ConnectToScreen succeeds, so Draw depends on that call
            // having run first.
            Marshal.Copy((IntPtr)MMFHelper.GetPointer(drawRequest.MMFName), frameBuffer, 0, 1024 * 600 * 4);
            lcdDev.ShowFullImage(frameBuffer,1024*600*4);
            return true;
        }

        public bool IsOpen() { return lcdDev != null; }

        public bool PollTouch() { return true; }

        public bool SendLeds(System.Drawing.Color[] colors)
        {
            throw new NotSupportedException();
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }
    }
}
