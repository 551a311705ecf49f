/*
 * Publishes frames to a shared memory mapping with a fixed 800 by 480 size, named per screen, so
 * another process can read them. ConnectToScreen closes any earlier mapping, creates or opens the
 * named mapping at 4 bytes per pixel, and pins a raw pointer to its view. Draw copies a whole
 * frame from the request's source mapping into that view through memcpy. CloseDisplay and the next
 * connect release the pointer and dispose the view and mapping, while touch, LEDs, brightness and
 * clearing only report success.
 */
using System;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using static SimHub.BitmapDisplay.AX206.GenericMMFService;

using DeviceId = System.String;
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.AX206
{
    public class GenericMMFService : BitmapDisplayServiceBase
    {
        /// <summary>
        /// Sequential with Pack = 1, so fields sit back to back with no padding and the two arrays
        /// are marshalled inline as 400 and 100 bytes; in this class only WidthPixels and
        /// HeightPixels are set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            //start of header, used to detect structure version
            public int StructVersion;

            public byte IsWriting;
            public Int32 WriteCount; //number of updates

            public Int32 WidthPixels; //device rendering width
            public Int32 HeightPixels; //device rendering height

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
            public byte[] renderMutexName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] reserved;
        }
        /// <summary>
        /// Calls the C runtime memcpy directly, which copies raw bytes with no bounds or overlap
        /// checks.
        /// </summary>
        internal class Native
        {
            //⚠️ r/w
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        }

        Header header;
        unsafe byte* pointer = null;
        readonly MMFHelper MMFHelper = new MMFHelper();
        unsafe public GenericMMFService()
        {

        }
        [MonitorAspect]
        public override bool NoPicture()
        {
           
            return true;
        }
        public int DisplayWidth { get; private set; }
        public int DisplayHeight { get; private set; }
        [MonitorAspect]
        public override bool ClearScreen()
        {
            return true;
        }

        public override bool IsOpen()
        {
            return true;
        }
        public override unsafe IntPtr GetMMFPointer()
        {
            return (IntPtr)pointer;
        }
        public override unsafe void SetMMFContent(IntPtr source, int  length)
        {
            // Copies length bytes with no bound check, so the caller must keep length within the
            // mapped view and the pointer must be non-null.
            Native.memcpy((IntPtr)pointer,source,(UIntPtr)length);
        }

      
        MemoryMappedViewAccessor accessor;
        MemoryMappedFile mmf;

        /// <summary>
        /// Clears the pointer first, then releases the pointer acquired on the view before
        /// disposing the accessor and mapping, so each AcquirePointer is paired with one
        /// ReleasePointer; the null-conditional calls make it a no-op when nothing is open.
        /// </summary>
        unsafe private void CloseMMF()
        {
            pointer = null;
            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor?.Dispose();
            accessor = null;
            mmf?.Dispose();
            mmf = null;
        }

        public unsafe override bool CloseDisplay()
        {
            try
            {
                CloseMMF();                
            }
            catch { }
            return true;
        }
        [MonitorAspect]
        public override unsafe ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            var result = new ConnectionResult();
            try
            {
                CloseMMF();
                header.WidthPixels = 800;
                header.HeightPixels = 480;

                // Four bytes per pixel: 800 × 480 × 4 = 1,536,000 bytes, the same count Draw
                // copies.
                int bufferSize=(header.WidthPixels*header.HeightPixels*4);

                result.DisplayWidth = header.WidthPixels;
                result.DisplayHeight = header.HeightPixels;

                var mmmfName = "SimHubDashRender" + request.screenId;
                // CreateOrOpen attaches to an existing mapping of this name or creates one; the
                // same name is returned as DisplayId.
                mmf = MemoryMappedFile.CreateOrOpen(mmmfName, bufferSize, MemoryMappedFileAccess.ReadWrite);

                accessor = mmf.CreateViewAccessor(0, bufferSize, MemoryMappedFileAccess.Write);
                // Stores the view's base address in pointer; it stays valid until CloseMMF
                // releases it.
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

                result.Connected = true;
                result.DisplayId = mmmfName;
                result.ExtraInfos = "";
                result.ModelName = "MMF Render";

               
            }
            catch
            {
            }
            
            // If any step throws, the exception is swallowed and the result comes back without
            // Connected set to true.
            return result;

        }
        [MonitorAspect]
        public override unsafe bool Draw(DrawRequest drawRequest)
        {
           var bptr =  MMFHelper.GetPointer(drawRequest.MMFName);
           // Copies a fixed 1,536,000 bytes, one full 800 × 480 frame at 4 bytes per pixel, so the
           // source mapping must hold at least that much.
           SetMMFContent((IntPtr)bptr, 1536000);

            return true;
        }
        [MonitorAspect]
        public override bool PollTouch()
        {
            return true;
        }
        [MonitorAspect]
        public override bool SendLeds(Color[] colors)
        {
            return true;

        }

        public  override bool SetBrightness(int brightness)
        {
            return true;
        }
    }
}
