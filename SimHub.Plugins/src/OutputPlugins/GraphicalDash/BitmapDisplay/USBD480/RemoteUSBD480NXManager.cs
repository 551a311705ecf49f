/*
 * Drives USBD480NX screens much like the plain USBD480 manager: size from DisplayInfoNX, touch
 * polling on, and frames copied or rotated 180 degrees into the shared buffer. In addition, the
 * connection request carries the hardware LED count, the requested revision ids and the revision
 * list known to the device detector, so the service can pick a matching unit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.USBD480NX;
using SimHub.Plugins.Devices.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class RemoteUSBD480NXManager : RemoteDisplayManagerBase<USBD480NXService, USBD480NXSettings, WrapperNX.DisplayInfoNX>
    {
        public RemoteUSBD480NXManager(USBD480NXSettings settings)
            : base(480, 272, "USBD480NX",settings,300,60)
        {
        }

        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // The LED count and requested revisions both come from the settings object passed to
            // the constructor.
            return new Dictionary<string, object> {
                { "LEDsCount" , (Settings as USBD480NXSettings).HardwareLEDs },
                { "RequestedRevisions" , (Settings as USBD480NXSettings).RevisionIds },
                { "KnownRevisions" , DevicesDetector.KnownNXRevisions() }
            };
        }


        [System.Runtime.InteropServices.DllImport("SimHub.BitmapDisplay.Maths.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void Rotate180ARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target);

        /// <summary>
        /// Turns on touch polling in the base manager for this display.
        /// </summary>
        protected override bool PollTouch => true;

        public override int GetBufferSize(WrapperNX.DisplayInfoNX displayinfo)
        {
            // 480x272 gives 130,560 pixels, times four bytes, so 522,240 bytes.
            return (int)(displayinfo.Width * displayinfo.Height) * 4;
        }

        protected override Size GetCurrentSize(WrapperNX.DisplayInfoNX displayinfo)
        {
            return new Size((int)displayinfo.Width, (int)displayinfo.Height);
        }

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            unsafe
            {
                fixed (byte* ptr = bmp)
                {
                    // Unflipped frames are copied byte for byte. Flipped frames are rotated 180
                    // degrees directly into the mapped buffer. Both paths then request a draw.
                    if (!flipDisplay)
                    {
                        SetMMFContent(new IntPtr(ptr), width * height * 4);
                        Draw();
                    }
                    else
                    {
                        Rotate180ARGB(new IntPtr(ptr), width, height, GetMMFPointer());
                        Draw();
                    }
                }
            }
        }


    }
}
