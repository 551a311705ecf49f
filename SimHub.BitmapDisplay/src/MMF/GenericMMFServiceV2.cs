/*
 * Drives a display owned by another process through a shared memory block that the other process
 * creates and this side only opens. ConnectToScreen attaches to the block named from the screen
 * id, reads the render size the other side requests and sets the connected flag. Draw then copies
 * each frame into one of two buffers inside that block, updating the counters and flags the reader
 * uses, and throws when the reader stops requesting, stalls or changes size. PollTouch and
 * SetBrightness read and write other header fields through the same pointer, so they need a
 * successful connect first. CloseDisplay clears the connected flag and unmaps.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using TaltaZa.Extensions;

using SimHub.BitmapDisplay.MMF.V2;

using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
namespace SimHub.BitmapDisplay.MMF
{
    public class GenericMMFServiceV2Info
    {
        public int RenderWidth;
        public int RenderHeight;
        public int TouchMode;
        public bool TouchTraces;
    }


    public class GenericMMFServiceV2 : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {

        /// <summary>
        /// Draw writes frames at field offsets inside MMFHeaderV2, so the view has to span the
        /// whole structure.
        /// </summary>
        static unsafe int mmfSize = sizeof(MMFHeaderV2);

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        }

        public unsafe IntPtr GetMMFPointer()
        {
            return (IntPtr)pointer;
        }




        /// <summary>
        /// Pinned start of the view; null while disconnected, which CloseMMF and SetBrightness
        /// test.
        /// </summary>
        unsafe byte* pointer = null;
        private MemoryMappedViewAccessor? accessor = null;
        private MemoryMappedFile? mmf = null;

        private Size renderingSize;
        /// <summary>
        /// Time of the last observed change of the reader's ReadCount; Draw measures the stall
        /// timeout from it.
        /// </summary>
        private DateTime lastReadingChange;
        private int lastReadCount = 0;

        /// <summary>
        /// Last touch state that was reported, so PollTouch raises events only when the shared
        /// values differ from it.
        /// </summary>
        private bool CursorPressed = false;
        private int CursorCoordinatesX = 0;
        private int CursorCoordinatesY = 0;
        public bool NoPicture()
        {
            return true;
        }
        public bool ClearScreen()
        {
            return true;
        }

        public bool IsOpen()
        {
            return true;
        }

        class CommandPointer
        {
            public unsafe ActionCommand* Command;
        }


        public unsafe void SetMMFContent(IntPtr source, int length)
        {
            Native.memcpy((IntPtr)pointer, source, (UIntPtr)length);
        }


        /// <summary>
        /// The connected flag is cleared while the pointer is still valid, because once it is
        /// nulled the header can no longer be reached.
        /// </summary>
        private unsafe void CloseMMF()
        {
            if (pointer != null)
            {
                MMFHeaderV2* header = (MMFHeaderV2*)pointer;
                (*header).SimHubConnected = false;
            }
            pointer = null;
            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor?.Dispose();
            mmf?.Dispose();
            MMFHelper.Dispose();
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

        private unsafe bool OpenMMF(ConnectRequest request)
        {
            try
            {
                // A null mapping means there is nothing to attach to, so OpenMMF returns false and
                // ConnectToScreen returns an unconnected result; only a FileNotFoundException
                // becomes an error.
                mmf = MemoryMappedFileExtensions.TryOpenIfExists(MMFName(request), MemoryMappedFileRights.ReadWrite, HandleInheritability.None);
                if (mmf == null)
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                throw new Exception("Could not connect to MMF");
            }
            accessor = mmf.CreateViewAccessor(0, mmfSize, MemoryMappedFileAccess.ReadWrite);
            // Pins the view so the header can be used through a raw pointer until CloseMMF
            // releases it.
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

            return true;
        }

        /// <summary>
        /// Attaches to the render block of request.screenId, which the display program must have
        /// created, and takes the size it asks for as the rendering size.
        /// </summary>
        public unsafe ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            var result = new ConnectionResult();
            // A previous connection is closed before its fields are overwritten.
            if (pointer != null)
            {
                CloseMMF();
            }
            if (!OpenMMF(request))
            {
                return result;
            }
            MMFHeaderV2* header = (MMFHeaderV2*)pointer;
            // The size is fixed at connect time; Draw throws if the reader later requests another
            // size, which forces a reconnect.
            renderingSize = new Size((*header).RequestedRenderWidthPixels, (*header).RequestedRenderHeightPixels);
            // Starting the stall timer here gives the reader a full timeout period before the
            // first Draw can fail.
            lastReadCount = (*header).ReadCount;
            lastReadingChange = DateTime.UtcNow;
            (*header).SimHubConnected = true;
            result.Connected = true;
            result.DisplayId = request.screenId;
            result.DisplayWidth = renderingSize.Width;
            result.DisplayHeight = renderingSize.Height;
            result.ExtraInfos = "";
            result.ModelName = "MMF Render";
            return result;
        }

        private static string MMFName(SimHub.BitmapDisplay.Core.ConnectRequest request)
        {
            return "SimHubDashRenderv2" + request.screenId;
        }

        /// <summary>
        /// Builds a string from bytes up to the first zero or targetLength, whichever comes first,
        /// widening each byte to a char.
        /// </summary>
        private unsafe string ReadString(byte* target, int targetLength)
        {
            string res = "";
            for (int i = 0; i < targetLength; i++)
            {
                if (target[i] == 0)
                {
                    break;
                }
                else
                {
                    res += ((char)target[i]).ToString();
                }
            }
            return res;
        }
        /// <summary>
        /// Raises the command only while its request flag is set, then resets the slot so the same
        /// request is not raised twice.
        /// </summary>
        private unsafe void ProcessCommand(V2.ActionCommand* navigationCommand)
        {
            if ((*navigationCommand).RequestActive)
            {
                RaiseCommandTriggered((int)(*navigationCommand).Action);
                (*navigationCommand).Reset();
            }
        }

        SimHub.BitmapDisplay.Core.MMFHelper MMFHelper = new MMFHelper();
        public unsafe bool Draw(SimHub.BitmapDisplay.Core.DrawRequest drawRequest)
        {
            // The source frame is found by its mapping name through MMFHelper and copied from
            // there.
            var srcPointer = (IntPtr)MMFHelper.GetPointer(drawRequest.MMFName);
            MMFHeaderV2* header = (MMFHeaderV2*)pointer;
            if ((*header).RequestActive)
            {
               
                // Any change of ReadCount counts as progress by the reader and restarts the stall
                // timer.
                if (lastReadCount != (*header).ReadCount)
                {
                    lastReadCount = (*header).ReadCount;
                    lastReadingChange = DateTime.UtcNow;
                }

                // A ReadTimeout of 0 means 5 seconds; for example with ReadTimeout 0 and no
                // ReadCount change for 6 seconds, Draw throws.
                var timeoutDelay = (*header).ReadTimeout == 0 ? 5 : (*header).ReadTimeout;
                if ((DateTime.UtcNow - lastReadingChange).TotalSeconds > timeoutDelay)
                {
                    throw new Exception("Rendering request timeout");
                }

                if (new Size((*header).RequestedRenderWidthPixels, (*header).RequestedRenderHeightPixels) != renderingSize)
                {
                    throw new Exception("Rendering size changed");
                }
                // With double buffering on, frames alternate 1, 2, 1, 2; with it off, buffer 1 is
                // used every time.
                int bufferToWrite = 1;
                if ((*header).LastFilledBuffer == 1 && (*header).RequestDoubleBuffer)
                {
                    bufferToWrite = 2;
                }


                (*header).BufferCurrentlyWritten = bufferToWrite;
                // BufferCurrentlyWritten names the buffer being filled until it is set back to 0
                // after the copy, so the reader can tell which buffer is in progress.
                if (bufferToWrite == 1)
                {
                    (*header).RenderBuffer1.UpdateCount++;
                }
                if (bufferToWrite == 2)
                {
                    (*header).RenderBuffer2.UpdateCount++;
                }
                (*header).RenderedDataSize = renderingSize.Width * renderingSize.Height * 4;
                (*header).BytesPerRow = renderingSize.Width * 4;
                (*header).RenderedHeightPixels = renderingSize.Height;
                (*header).RenderedWidthPixels = renderingSize.Width;



                // Marshal.OffsetOf gives the byte offset of the chosen buffer inside the header;
                // for 800×480 the copy is 1,536,000 bytes. WriteCount, BufferCurrentlyWritten and
                // LastFilledBuffer are updated only after the copy ends.
                if (bufferToWrite == 1)
                {
                    Native.memcpy((IntPtr)pointer + (int)Marshal.OffsetOf<MMFHeaderV2>(nameof(MMFHeaderV2.RenderBuffer1)), srcPointer, (UIntPtr)(renderingSize.Width * renderingSize.Height * 4));
                }
                else
                {
                    Native.memcpy((IntPtr)pointer + (int)Marshal.OffsetOf<MMFHeaderV2>(nameof(MMFHeaderV2.RenderBuffer2)), srcPointer, (UIntPtr)(renderingSize.Width * renderingSize.Height * 4));
                }

                (*header).WriteCount++;
                (*header).BufferCurrentlyWritten = 0;
                (*header).LastFilledBuffer = bufferToWrite;
            }
            else
            {
                // An inactive request ends drawing with an exception instead of a silent skip.
                throw new Exception("Rendering request stopped");
            }

            return true;
        }



        /// <summary>
        /// Only one touch point, id 0, is reported: a press or a move while pressed raises it as
        /// TouchDown, and a release raises an empty array.
        /// </summary>
        public unsafe bool PollTouch()
        {
            MMFHeaderV2* header = (MMFHeaderV2*)pointer;

            bool touchTriggered = false;
            if (CursorPressed != (*header).CursorPressed)
            {
                touchTriggered = true;
            }
            if (CursorCoordinatesX != (*header).CursorCoordinatesX)
            {
                touchTriggered = true;
            }
            if (CursorCoordinatesY != (*header).CursorCoordinatesY)
            {
                touchTriggered = true;
            }
            CursorPressed = (*header).CursorPressed;
            CursorCoordinatesX = (*header).CursorCoordinatesX;
            CursorCoordinatesY = (*header).CursorCoordinatesY;
            if (touchTriggered)
            {
                if (CursorPressed)
                {
                    RaiseTouchPointsChanged(new BitmapTouchPoint[] {
                            new BitmapTouchPoint(0,new System.Drawing.Point(CursorCoordinatesX,CursorCoordinatesY),BitmapTouchPointState.TouchDown,1.0f)
                        });
                }
                else
                {
                    RaiseTouchPointsChanged(new BitmapTouchPoint[] { });
                }
            }

            return true;
        }


        public bool SendLeds(Color[] colors)
        {
            return true;
        }

        /// <summary>
        /// The null check lets brightness be set before a connect or after a close without touching
        /// memory.
        /// </summary>
        public unsafe bool SetBrightness(int brightness)
        {
            MMFHeaderV2* header = (MMFHeaderV2*)pointer;
            if (header != null)
            {
                (*header).Brightness = brightness;
            }
            return true;
        }


    }
}
