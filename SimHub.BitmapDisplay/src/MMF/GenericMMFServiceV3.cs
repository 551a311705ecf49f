/*
 * Extends the shared memory display protocol to several devices of one hardware family. The other
 * process publishes an index block of device entries. ConnectToScreen opens that index, attaches
 * to the render block of the available entry whose id matches the request, and reports the ids of
 * all available entries. Draw copies frames into double buffers as the V2 service does, PollTouch
 * reads four cursor slots, and SendLeds and SetBrightness write header fields, all through the
 * render pointer set at connect. CloseDisplay clears the connected flag, unmaps both blocks and
 * resets the per-connection helpers.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.Sockets;
using System.Drawing;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using TaltaZa.Extensions;

using SimHub.BitmapDisplay.MMF.V3;
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.MMF
{
    public class GenericMMFServiceV3Info
    {
        public int RenderWidth;
        public int RenderHeight;
        public int TouchMode;
        public bool TouchTraces;
    }


    public class GenericMMFServiceV3 : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {

        /// <summary>
        /// Each view spans one whole structure: the render view one MMFHeaderV3 and the index view
        /// one MMFDeviceIndex.
        /// </summary>
        static unsafe int mmfSize = sizeof(MMFHeaderV3);
        static unsafe int mmfIndexSize = sizeof(MMFDeviceIndex);

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        }

        public unsafe IntPtr GetMMFPointer()
        {
            return (IntPtr)pointer;
        }

        public unsafe IntPtr GetIndexPointer()
        {
            return (IntPtr)indexpointer;
        }



        MutexHelper2 MutexHelper2 = new MutexHelper2();


        unsafe byte* pointer = null;
        /// <summary>
        /// Pinned start of the index view; null while no index is open.
        /// </summary>
        unsafe byte* indexpointer = null;
        private MemoryMappedViewAccessor? accessor = null;
        private MemoryMappedFile? mmf = null;
        private MemoryMappedViewAccessor? indexaccessor = null;
        private MemoryMappedFile? indexmmf = null;
        private Size renderingSize;
        /// <summary>
        /// Time of the last observed change of the reader's ReadCount, used by Draw for the stall
        /// timeout.
        /// </summary>
        private DateTime lastReadingChange;
        private int lastReadCount = 0;
        /// <summary>
        /// Copy of the colors last written; together with lastLedsWrite it lets SendLeds skip
        /// identical writes within one second.
        /// </summary>
        private Color[]? lastColors;
        private DateTime lastLedsWrite;
        /// <summary>
        /// Starts empty, so the first PollTouch raises an event only if some cursor is pressed.
        /// </summary>
        private BitmapTouchPoint[] lastTouchPoints = new BitmapTouchPoint[0];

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
        SimHub.BitmapDisplay.Core.MMFHelper MMFHelper = new MMFHelper();

        /// <summary>
        /// The connected flag is cleared while the render pointer is still valid. Both views are
        /// then unmapped, MMFHelper is replaced with a new instance so Draw has one after a
        /// reconnect, and MutexHelper2.ReleaseMutex is called.
        /// </summary>
        private unsafe void CloseAllMMF()
        {
            if (pointer != null)
            {
                MMFHeaderV3* header = (MMFHeaderV3*)pointer;
                (*header).SimHubConnected = false;
            }
            CloseDisplayMMF();
            CloseIndexMMF();
            MMFHelper?.Dispose();
            MMFHelper = new MMFHelper();
            MutexHelper2.ReleaseMutex();
        }

        /// <summary>
        /// The pointer is nulled and released before the accessor and file are disposed, and every
        /// field is nulled, so a repeated call finds only nulls.
        /// </summary>
        private unsafe void CloseIndexMMF()
        {
            indexpointer = null;
            indexaccessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            indexaccessor?.Dispose();
            indexaccessor = null;
            indexmmf?.Dispose();
            indexmmf = null;
        }
        private unsafe void CloseDisplayMMF()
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
                CloseAllMMF();
            }
            catch { }
            return true;
        }

        /// <summary>
        /// A null mapping makes connect return an empty result; a FileNotFoundException becomes an
        /// error that ConnectToScreen catches.
        /// </summary>
        private unsafe bool OpenIndexMMF(ConnectRequest request)
        {
            try
            {
                indexmmf = MemoryMappedFileExtensions.TryOpenIfExists(IndexMMFName(request), MemoryMappedFileRights.ReadWrite, HandleInheritability.None);
                if (indexmmf == null)
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                throw new Exception("Could not connect to index MMF");
            }
            indexaccessor = indexmmf.CreateViewAccessor(0, mmfIndexSize, MemoryMappedFileAccess.ReadWrite);
            indexaccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref indexpointer);
            return true;
        }

        /// <summary>
        /// Opens and pins the render block named by the device entry, in the same way OpenIndexMMF
        /// handles the index.
        /// </summary>
        private unsafe bool OpenMMF(ConnectRequest request, DeviceEntry* device)
        {
            try
            {
                mmf = MemoryMappedFileExtensions.TryOpenIfExists(MMFName(request, device), MemoryMappedFileRights.ReadWrite, HandleInheritability.None);
                if (mmf == null)
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                throw new Exception("Could not connect to render MMF");
            }
            accessor = mmf.CreateViewAccessor(0, mmfSize, MemoryMappedFileAccess.ReadWrite);
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

            return true;
        }

        private static unsafe string MMFName(SimHub.BitmapDisplay.Core.ConnectRequest request, DeviceEntry* device)
        {
            // The name combines the hardware family with the entry's two identifiers; see
            // GetRenderMMFName.
            return (*device).GetMMFName(request.HardwareFamilyId);
        }
        private static string IndexMMFName(ConnectRequest request)
        {
            return MMFDeviceIndexHelper.IndexMMFName(request.HardwareFamilyId);
        }

        public unsafe SimHub.BitmapDisplay.Core.ConnectionResult ConnectToScreen(SimHub.BitmapDisplay.Core.ConnectRequest request)
        {

            int requestedLedCount = 0;
            // A missing key means zero LEDs. The conversion runs before the try, so a value that
            // cannot be converted throws to the caller.
            if (request.ExtraParamameters.TryGetValue("LEDsCount", out var disoveryProperty))
            {
                requestedLedCount = System.Convert.ToInt32(disoveryProperty);
            }

            SimHub.BitmapDisplay.Core.ConnectionResult? result = null;
            try
            {
                // Every attempt starts from no open views.
                CloseAllMMF();

                if (OpenIndexMMF(request))
                {
                    MMFDeviceIndex* header = (MMFDeviceIndex*)indexpointer;

                    // First pass: each available entry whose id equals targetMatchingID opens its
                    // render block and builds the connected result; an entry whose block is
                    // missing is skipped.
                    MMFDeviceIndexHelper.ForEachDevice(header, delegate (DeviceEntry* device)
                    {
                        if ((*device).Available)
                        {
                            if (request.targetMatchingID == (*device).GetDeviceID() && OpenMMF(request, device))
                            {
                                MMFHeaderV3* render = (MMFHeaderV3*)pointer;
                                renderingSize = new Size((*render).RequestedRenderWidthPixels, (*render).RequestedRenderHeightPixels);
                                lastReadCount = (*render).ReadCount;
                                lastReadingChange = DateTime.UtcNow;
                                (*render).SimHubConnected = true;
                                result = new SimHub.BitmapDisplay.Core.ConnectionResult();
                                result.Connected = true;
                                result.DisplayId = (*device).GetDeviceID();
                                result.DisplayWidth = renderingSize.Width;
                                result.DisplayHeight = renderingSize.Height;
                                // Example: LEDsCount "12" gives 12 when MaxLeds is at least 12 and
                                // MaxLeds otherwise; a missing key gives 0.
                                result.AvailableLedCount = Math.Min(requestedLedCount, MMFHeaderV3.MaxLeds);
                                result.ExtraInfos = "";
                                result.ModelName = (*device).GetDeviceInfo();
                            }
                        }
                    });

                    // When no entry matched, a fresh unconnected result still carries the
                    // discovered ids.
                    if (result == null)
                    {
                        result = new SimHub.BitmapDisplay.Core.ConnectionResult();
                    }
                    // Second pass lists every available id, so the caller sees them whether or not
                    // one matched.
                    MMFDeviceIndexHelper.ForEachDevice(header, delegate (DeviceEntry* device)
                    {
                        if ((*device).Available)
                        {
                            result.DiscoveredIds.Add((*device).GetDeviceID());
                        }
                    });
                }

            }
            catch
            {

            }
            // An exception before result was set leaves it null; an unconnected result is returned
            // instead.
            return result ?? new SimHub.BitmapDisplay.Core.ConnectionResult();


        }



        /// <summary>
        /// Raises the command only while its request flag is set, then resets the slot so the same
        /// request is not raised twice.
        /// </summary>
        private unsafe void ProcessCommand(V3.ActionCommand* navigationCommand)
        {
            if ((*navigationCommand).RequestActive)
            {
                RaiseCommandTriggered((int)(*navigationCommand).Action);
                (*navigationCommand).Reset();
            }
        }

        /// <summary>
        /// Raises an event only when the pressed points differ from the last ones raised, compared
        /// by id, state and position.
        /// </summary>
        public unsafe bool PollTouch()
        {
            MMFHeaderV3* header = (MMFHeaderV3*)pointer;

            var touchPoints = ReadTouchPoints(header);
            if (!TouchPointsEquals(lastTouchPoints, touchPoints))
            {
                lastTouchPoints = touchPoints;
                RaiseTouchPointsChanged(touchPoints);
            }
            return true;
        }

        /// <summary>
        /// The four cursor slots map to ids 0 to 3 in order, and released slots are dropped; with
        /// slots 1 and 3 pressed the array holds ids 0 and 2.
        /// </summary>
        private static unsafe BitmapTouchPoint[] ReadTouchPoints(MMFHeaderV3* data)
        {
            return new BitmapTouchPoint[]
            {
                ToBitmapTouchPoint(0, data->Cursor1),
                ToBitmapTouchPoint(1, data->Cursor2),
                ToBitmapTouchPoint(2, data->Cursor3),
                ToBitmapTouchPoint(3, data->Cursor4)
            }.Where(point => point != null).ToArray()!;
        }

        private static BitmapTouchPoint? ToBitmapTouchPoint(int id, MMFTouchPoint point)
        {
            return ToBitmapTouchPoint(id, point.CursorPressed, point.CursorCoordinatesX, point.CursorCoordinatesY);
        }

        private static BitmapTouchPoint? ToBitmapTouchPoint(int id, bool pressed, int x, int y)
        {
            if (!pressed)
            {
                return null;
            }
            return new BitmapTouchPoint(id, new Point(x, y), BitmapTouchPointState.TouchDown, 1.0f);
        }

        /// <summary>
        /// Null counts as empty. Points are compared index by index, which works because
        /// ReadTouchPoints always emits them in slot order; pressure is not compared.
        /// </summary>
        private static bool TouchPointsEquals(BitmapTouchPoint[]? left, BitmapTouchPoint[]? right)
        {
            left ??= new BitmapTouchPoint[0];
            right ??= new BitmapTouchPoint[0];
            if (left.Length != right.Length)
            {
                return false;
            }
            for (var i = 0; i < left.Length; i++)
            {
                if (left[i].Id != right[i].Id || left[i].State != right[i].State || left[i].Point != right[i].Point)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies one frame into a render buffer, as V2 does. Throws when the request is inactive,
        /// when the reader has stalled, or when the requested size no longer equals renderingSize.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            var srcPointer = (IntPtr)MMFHelper.GetPointer(drawRequest.MMFName);
            MMFHeaderV3* header = (MMFHeaderV3*)pointer;
            if (!(*header).RequestActive)
            {
                throw new Exception("Rendering request stopped");
            }
            if (lastReadCount != (*header).ReadCount)
            {
                lastReadCount = (*header).ReadCount;
                lastReadingChange = DateTime.UtcNow;
            }
            // A ReadTimeout of 0 means 5 seconds; without a ReadCount change for longer than that,
            // Draw throws.
            var timeoutDelay = (*header).ReadTimeout == 0 ? 5 : (*header).ReadTimeout;
            if ((DateTime.UtcNow - lastReadingChange).TotalSeconds > timeoutDelay)
            {
                throw new Exception("Rendering request timeout");
            }
            if (new Size((*header).RequestedRenderWidthPixels, (*header).RequestedRenderHeightPixels) != renderingSize)
            {
                throw new Exception("Rendering size changed");
            }
            // Example: LastFilledBuffer 1 with RequestDoubleBuffer gives 2; LastFilledBuffer 2, or
            // double buffering off, gives 1.
            int bufferToWrite = (*header).LastFilledBuffer == 1 && (*header).RequestDoubleBuffer ? 2 : 1;
            (*header).BufferCurrentlyWritten = bufferToWrite;
            if (bufferToWrite == 1)
            {
                (*header).RenderBuffer1.UpdateCount++;
            }
            else
            {
                (*header).RenderBuffer2.UpdateCount++;
            }
            (*header).RenderedDataSize = renderingSize.Width * renderingSize.Height * 4;
            (*header).BytesPerRow = renderingSize.Width * 4;
            (*header).RenderedHeightPixels = renderingSize.Height;
            (*header).RenderedWidthPixels = renderingSize.Width;
            var target = bufferToWrite == 1 ? nameof(MMFHeaderV3.RenderBuffer1) : nameof(MMFHeaderV3.RenderBuffer2);
            // Copies width × height × 4 bytes at the buffer's offset inside the header, for
            // example 2,457,600 bytes at 1024×600. The counters and flags that follow are updated
            // only after the copy, and LastFilledBuffer is set last, which also steers the next
            // choice of buffer.
            Native.memcpy((IntPtr)pointer + (int)Marshal.OffsetOf<MMFHeaderV3>(target), srcPointer, (UIntPtr)(renderingSize.Width * renderingSize.Height * 4));
            (*header).WriteCount++;
            (*header).BufferCurrentlyWritten = 0;
            (*header).LastFilledBuffer = bufferToWrite;
            return true;
        }

        /// <summary>
        /// Writes the colors (ARGB) when they changed, or at least once a second so a restarted
        /// display program gets them again. Ignored when no render mapping is open.
        /// </summary>
        public unsafe bool SendLeds(Color[] colors)
        {
            // A null pointer means no render block is attached, so the call does nothing.
            MMFHeaderV3* header = (MMFHeaderV3*)pointer;
            if (header == null || colors == null)
            {
                return true;
            }
            // Example: the same colors sent 0.5 s after the last write are skipped, and sent 1.2 s
            // after they are written again.
            if (lastColors != null && lastColors.SequenceEqual(colors) && (DateTime.UtcNow - lastLedsWrite).TotalSeconds < 1)
            {
                return true;
            }
            // Colors beyond MaxLeds are dropped. Slots past count keep their old values, and
            // LedsCount tells the reader how many are current, while LedsWriteCount changes on
            // every write.
            var count = Math.Min(colors.Length, MMFHeaderV3.MaxLeds);
            for (int i = 0; i < count; i++)
            {
                (*header).Leds.Colors[i] = colors[i].ToArgb();
            }
            (*header).LedsCount = count;
            (*header).LedsWriteCount++;
            // The clone keeps later changes to the caller's array from affecting the next
            // comparison.
            lastColors = (Color[])colors.Clone();
            lastLedsWrite = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// The null check lets brightness be set before a connect or after a close without touching
        /// memory.
        /// </summary>
        public unsafe bool SetBrightness(int brightness)
        {
            MMFHeaderV3* header = (MMFHeaderV3*)pointer;
            if (header != null)
            {
                (*header).DisplayBrightness = brightness;
            }
            return true;
        }


    }
}
