/*
 * Exchanges frames, touch state and brightness with another process through one shared mapping
 * laid out as MMFHeaderV2, which includes two render buffers. OpenMMF attaches to an existing
 * mapping named per screen and pins a pointer to it. Draw acts only while the other side has a
 * request active, checks that it keeps reading and that the requested size matches, then copies
 * the frame into one of the two buffers and updates counters telling which buffer is complete.
 * PollTouch turns changes in the shared cursor fields into touch events, and CloseMMF marks SimHub
 * as disconnected before unmapping.
 */
using System;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using TaltaZa.Extensions;
using static SimHub.BitmapDisplay.MMF.GenericMMFServiceV2;
using RPCHelper = SimHub.BitmapDisplay.Core.RPCHelper;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.MMF.V2;

namespace SimHub.BitmapDisplay.MMF
{
    public class GenericMMFServiceV2Info
    {
        public int RenderWidth;
        public int RenderHeight;
        public int TouchMode;
        public bool TouchTraces;
    }
    public class GenericMMFServiceV2 : BitmapDisplayServiceBase
    {
        internal class Native
        {
            //⚠️ r/w
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        }

        unsafe byte* pointer = null;
        readonly MMFHelper MMFHelper = new MMFHelper();

        MemoryMappedViewAccessor accessor;
        MemoryMappedFile mmf;

        /// <summary>
        /// sizeof gives the unmanaged size of the whole MMFHeaderV2, both render buffers included,
        /// and is the exact length of the view mapped in OpenMMF.
        /// </summary>
        private static unsafe int mmfSize = sizeof(MMF.V2.MMFHeaderV2);

        Size renderingSize;

        /// <summary>
        /// Time of the last observed change in the shared ReadCount; Draw throws when this falls
        /// further behind than the timeout.
        /// </summary>
        DateTime lastReadingChange;
        int lastReadCount = 0;

        unsafe public GenericMMFServiceV2()
        {

        }
        [MonitorAspect]
        public override bool NoPicture()
        {

            return true;
        }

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
        public override unsafe void SetMMFContent(IntPtr source, int length)
        {
            Native.memcpy((IntPtr)pointer, source, (UIntPtr)length);
        }

        unsafe private void CloseMMF()
        {
            // Clears SimHubConnected in the shared header while the view is still mapped, so the
            // other process can see the disconnect before the pointer is released and the accessor
            // and mapping are disposed.
            if ((IntPtr)pointer != IntPtr.Zero)
            {
                var mmfheader = (MMFHeaderV2*)pointer;
                mmfheader->SimHubConnected = false;
            }
            
            pointer = null;
            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor?.Dispose();
            mmf?.Dispose();
            MMFHelper.Dispose();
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
        private unsafe bool OpenMMF(ConnectRequest request)
        {


            try
            {
                // A null result makes OpenMMF return false; a FileNotFoundException is rethrown as
                // a general Exception.
                mmf = MemoryMappedFileExtensions.TryOpenIfExists(MMFName(request), MemoryMappedFileRights.ReadWrite, System.IO.HandleInheritability.None);
                if (mmf == null) return false;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception("Could not connect to " + "MMF");
            }


            // Maps exactly sizeof(MMFHeaderV2) bytes read/write, so every later header and buffer
            // write must stay inside that struct.
            accessor = mmf.CreateViewAccessor(0, mmfSize, MemoryMappedFileAccess.ReadWrite);
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

            return true;
        }
        private static string MMFName(ConnectRequest request)
        {
            // For screenId 2 this gives SimHubDashRenderv22.
            return "SimHubDashRenderv2"+request.screenId;
        }
        /// <summary>
        /// Reads at most targetLength bytes and stops at the first zero byte; each byte becomes the
        /// char with the same code, so bytes above 127 become Latin-1 characters rather than
        /// decoded UTF-8.
        /// </summary>
        unsafe private string ReadString(byte* target, int targetLength)
        {
            string st = "";
            for (int j = 0; j < targetLength; j++)
            {
                if (target[j] == 0)
                    break;

                st += ((char)target[j]).ToString();

            }
            return st;
        }
        private class CommandPointer
        {
            public unsafe ActionCommand* Command;
        }

        /// <summary>
        /// Raises the command only while RequestActive is set, then Reset clears the flag so the
        /// same request is not raised again on a later call.
        /// </summary>
        private unsafe void ProcessCommand(ActionCommand* navigationCommand )
        {
            if (navigationCommand->RequestActive)
            {
                RaiseCommandTriggered((int)navigationCommand->Action);
                navigationCommand->Reset();
            }
        }
        [MonitorAspect]
        public unsafe override bool Draw(DrawRequest drawRequest)
        {
            var bptr = (byte*)MMFHelper.GetPointer(drawRequest.MMFName);

            var mmfheader = (MMFHeaderV2*)pointer;

            // Any state other than an active request throws, so a stopped request ends drawing
            // with an error instead of a silent no-op.
            if (mmfheader->RequestActive == true) //Write if plugin & SimHub is ready
            {


                // This code never writes ReadCount, so a change means the other side has read;
                // each change restarts the timeout clock.
                if (lastReadCount != mmfheader->ReadCount)
                {
                    lastReadCount = mmfheader->ReadCount;
                    lastReadingChange = DateTime.UtcNow;
                }

                // A ReadTimeout of 0 means 5 seconds; with ReadTimeout 3, a ReadCount left
                // unchanged for more than 3 seconds throws.
                var timeout = mmfheader->ReadTimeout == 0 ? 5 : mmfheader->ReadTimeout;
                if ((DateTime.UtcNow - lastReadingChange).TotalSeconds > timeout)
                {
                    throw new Exception("Rendering request timeout");
                }

                // renderingSize must equal the requested width and height; any mismatch throws
                // instead of writing a frame of the wrong dimensions.
                if (new Size(mmfheader->RequestedRenderWidthPixels, mmfheader->RequestedRenderHeightPixels) != renderingSize)
                {
                    throw new Exception("Rendering size changed");
                }


                // Buffer 2 is chosen only when double buffering is requested and buffer 1 was
                // filled last, so double-buffered frames alternate 1, 2, 1, 2 while
                // single-buffered frames always go to buffer 1.
                int renderBuffer = 1;
                if (mmfheader->LastFilledBuffer == 1 && mmfheader->RequestDoubleBuffer)
                {
                    renderBuffer = 2;
                }
                // Names the buffer being filled for the duration of the copy; it goes back to 0
                // once the copy and counters are done.
                mmfheader->BufferCurrentlyWritten = renderBuffer;

                if (renderBuffer == 1)
                {
                    mmfheader->RenderBuffer1.UpdateCount++;
                }
                if (renderBuffer == 2)
                {
                    mmfheader->RenderBuffer2.UpdateCount++;
                }

                // For an 800 × 480 frame this gives 1,536,000 data bytes and 3,200 bytes per row.
                mmfheader->RenderedDataSize = renderingSize.Width * renderingSize.Height * 4;
                mmfheader->BytesPerRow = renderingSize.Width * 4;
                mmfheader->RenderedHeightPixels = renderingSize.Height;
                mmfheader->RenderedWidthPixels = renderingSize.Width;

                //Write bitmap data, aka RenderBuffer%lastfilledbuffer
                if (renderBuffer == 1)
                {
                    // The destination is the mapped base plus the marshalled offset of the chosen
                    // buffer field in MMFHeaderV2; the source must hold at least Width × Height ×
                    // 4 bytes.
                    Native.memcpy((IntPtr)pointer + (int)Marshal.OffsetOf<MMF.V2.MMFHeaderV2>("RenderBuffer1"), (IntPtr)bptr, (UIntPtr)(renderingSize.Width * renderingSize.Height * 4));
                }
                else
                {
                    Native.memcpy((IntPtr)pointer + (int)Marshal.OffsetOf<MMF.V2.MMFHeaderV2>("RenderBuffer2"), (IntPtr)bptr, (UIntPtr)(renderingSize.Width * renderingSize.Height * 4));
                }

                // WriteCount and LastFilledBuffer change only after the copy, and LastFilledBuffer
                // decides which buffer the next double-buffered Draw picks.
                mmfheader->WriteCount++; //"Consumes" the rendering request
                mmfheader->BufferCurrentlyWritten = 0;
                mmfheader->LastFilledBuffer = renderBuffer;
            }
            else
            {
                throw new Exception("Rendering request stopped");
            }

            return true;

        }
        bool CursorPressed;
        int CursorCoordinatesX;
        int CursorCoordinatesY;
        [MonitorAspect]
        public unsafe override bool PollTouch()
        {
            // Dereferences the mapped header without a null check, so it depends on a successful
            // OpenMMF.
            MMFHeaderV2* sharedMmfHeader = (MMFHeaderV2*)pointer;

            bool CursorChanged = false;
            if (CursorPressed != sharedMmfHeader->CursorPressed)
            {
                CursorChanged = true;
            }
            if (CursorCoordinatesX != sharedMmfHeader->CursorCoordinatesX)
            {
                CursorChanged = true;
            }
            if (CursorCoordinatesY != sharedMmfHeader->CursorCoordinatesY)
            {
                CursorChanged = true;
            }

            CursorPressed = sharedMmfHeader->CursorPressed;
            CursorCoordinatesX = sharedMmfHeader->CursorCoordinatesX;
            CursorCoordinatesY = sharedMmfHeader->CursorCoordinatesY;



            // Events fire only on change: while pressed, each move raises the new point; a
            // release, or a coordinate change while not pressed, raises null.
            if (CursorChanged)
            {
                if (CursorPressed)
                {
                    RaiseTouchChanged(new Point(CursorCoordinatesX, CursorCoordinatesY));
                }
                else
                {
                    RaiseTouchChanged(null);
                }
            }

            return true;
        }
        [MonitorAspect]
        public  override bool SendLeds(Color[] colors)
        {
            return true;

        }
        public unsafe override bool SetBrightness(int brightness)
        {
            MMFHeaderV2* sharedMmfHeader = (MMFHeaderV2*)pointer;
            // Writes brightness into the shared header only when a view is mapped; the call
            // returns true either way.
            if (sharedMmfHeader!=null)
            {
                sharedMmfHeader->Brightness = brightness;
            }
            return true;
        }
    }
}
