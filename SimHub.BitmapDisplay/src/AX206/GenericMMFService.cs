/*
 * Exposes a fixed 800×480 display whose frames are written into a named shared memory block that
 * another process can read. ConnectToScreen drops any earlier mapping, creates or opens a block
 * named from the screen id and sized for four bytes per pixel, and pins a raw pointer to its
 * start. Draw looks up the source frame by the request's mapping name and copies one whole frame
 * over that pointer. CloseDisplay releases the pointer and unmaps the block. Touch, LEDs,
 * brightness and clearing report success without doing anything.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
namespace SimHub.BitmapDisplay.AX206
{
    public class GenericMMFService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            public Int32 StructVersion;
            public byte IsWriting;
            public Int32 WriteCount;
            public Int32 WidthPixels;
            public Int32 HeightPixels;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x190)]
            public byte[] renderMutexName; // char[]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] reserved;
        };

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        }

        /// <summary>
        /// Returns the pinned address of the view, which is null before a connect and after a
        /// close.
        /// </summary>
        public unsafe IntPtr GetMMFPointer()
        {
            return (IntPtr)pointer;
        }





        /// <summary>
        /// Raw address taken from AcquirePointer; it must be released through the accessor before
        /// the accessor is disposed, the order CloseMMF keeps.
        /// </summary>
        unsafe byte* pointer = null;
        private Header header;
        private MemoryMappedViewAccessor? accessor = null;
        private MemoryMappedFile? mmf = null;


        public bool NoPicture()
        {
            return true;
        }
        public int DisplayWidth { get; private set; }
        public int DisplayHeight { get; private set; }
        public bool ClearScreen()
        {
            return true;
        }
        public bool IsOpen()
        {
            return true;
        }
        SimHub.BitmapDisplay.Core.MMFHelper MMFHelper = new MMFHelper();
        /// <summary>
        /// The caller must keep length within the mapped size (800 × 480 × 4 = 1,536,000 bytes),
        /// since the copy goes straight to the start of the view.
        /// </summary>
        public unsafe void SetMMFContent(IntPtr source, int length)
        {
            Native.memcpy((IntPtr)pointer, source, (UIntPtr)length);
        }


        /// <summary>
        /// The pointer is cleared first and its reference released before the accessor and the file
        /// are disposed, so nothing still points into the view once it is unmapped.
        /// </summary>
        private unsafe void CloseMMF()
        {
            pointer = null;
            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor?.Dispose();
            accessor = null;
            mmf?.Dispose();
            mmf = null;

        }
        public bool CloseDisplay()
        {
            try
            {
                CloseMMF();
            }
            catch { }
            return true;
        }




        public unsafe SimHub.BitmapDisplay.Core.ConnectionResult ConnectToScreen(SimHub.BitmapDisplay.Core.ConnectRequest request)
        {
            var result = new SimHub.BitmapDisplay.Core.ConnectionResult();
            // Any failure leaves result with its default values, so the caller gets an unconnected
            // result instead of an exception.
            try
            {
                // Reconnecting starts from no open view, so a second call does not keep the
                // earlier mapping alive.
                CloseMMF();
                // Just for AX206
                header.WidthPixels = 800;
                header.HeightPixels = 480;
                // Four bytes per pixel: 800 × 480 × 4 gives 1,536,000 bytes, used for both the
                // mapping and the view.
                var size = header.WidthPixels * header.HeightPixels * 4;
                result.DisplayWidth = header.WidthPixels;
                result.DisplayHeight = header.HeightPixels;
                var name = "SimHubDashRender" + request.screenId;
                mmf = MemoryMappedFile.CreateOrOpen(name, size, MemoryMappedFileAccess.ReadWrite);
                accessor = mmf.CreateViewAccessor(0, size, MemoryMappedFileAccess.Write);
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                result.Connected = true;
                result.DisplayId = name;
                result.ExtraInfos = "";
                result.ModelName = "MMF Render";
            
            }
            catch { }
            return result;


        }

        public unsafe bool Draw(DrawRequest drawRequest)
        {
            var srcPointer = MMFHelper.GetPointer(drawRequest.MMFName);
            // Always copies exactly one 800×480 frame at four bytes per pixel, the same size the
            // mapping was given in ConnectToScreen.
            SetMMFContent((IntPtr)srcPointer, 800 * 480 * 4);
            return true;
        }

        #region currently unsupported features
        public bool PollTouch()
        {
            return true;
        }


        public bool SendLeds(Color[] colors)
        {
            return true;
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }

        #endregion
    }
}
