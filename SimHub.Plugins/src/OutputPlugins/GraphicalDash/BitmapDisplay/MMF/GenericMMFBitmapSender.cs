/*
 * Copies a rendered frame of 4 bytes per pixel into a shared-memory target, either unchanged or
 * turned 180 degrees by a native routine. The byte array is pinned, so both paths read it through
 * a raw pointer.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF
{
    internal static class GenericMMFBitmapSender
    {

        [System.Runtime.InteropServices.DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate180ARGB", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void Rotate180ARGB(IntPtr sourcePointer, Int32 sourceWidth, Int32 sourceHeight, IntPtr target);

        public static unsafe void SendBitmapToMMF(byte[] bmp, int width, int height, bool flipDisplay, IntPtr target, Action<IntPtr, int> setMMFContent)
        {
            fixed (byte* p = bmp)
            {
                // When flipping, the native routine writes straight to target and setMMFContent is
                // never called. Otherwise the size is width times height times 4, so 800x480 gives
                // 1,536,000 bytes.
                if (flipDisplay)
                    Rotate180ARGB((IntPtr)p, width, height, target);
                else
                    setMMFContent((IntPtr)p, (width * height) * 4);
            }
        }

    }
}
