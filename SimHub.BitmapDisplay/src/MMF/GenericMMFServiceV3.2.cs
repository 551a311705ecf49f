/*
 * Connects to a device chosen from a shared index mapping, then works against that device's own
 * render mapping. ConnectToScreen closes everything, opens the index for the hardware family,
 * walks its ten entries for an available one whose device ID equals the request's target, opens
 * the render mapping that entry names, and lists every available ID as discovered. The index and
 * render views each keep a pinned pointer valid until CloseAllMMF, which marks SimHub
 * disconnected, unmaps both, replaces the MMFHelper and releases MutexHelper2's mutex. PollTouch
 * and SetBrightness use the render header through that pointer.
 */
using System;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using System.Linq;
using TaltaZa.Extensions;
using static SimHub.BitmapDisplay.MMF.GenericMMFServiceV3;
using RPCHelper = SimHub.BitmapDisplay.Core.RPCHelper;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.MMF.V3;
using SimHub.BitmapDisplay.MMF;

namespace SimHub.BitmapDisplay.MMF
{
    public class GenericMMFServiceV3Info
    {
        public int RenderWidth;
        public int RenderHeight;
        public int TouchMode;
        public bool TouchTraces;
    }
    public class GenericMMFServiceV3 : BitmapDisplayServiceBase
    {
        internal class Native
        {
            //⚠️ r/w
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        }
        MutexHelper2 MutexHelper2 = new MutexHelper2();


        unsafe byte* pointer = null;

        unsafe byte* indexpointer = null;

        MMFHelper MMFHelper = new MMFHelper();

        MemoryMappedViewAccessor accessor; //shared: main render MMF
        MemoryMappedFile mmf;

        ////// NEW:Index //////
        MemoryMappedViewAccessor indexaccessor;
        MemoryMappedFile indexmmf;

        /// <summary>
        /// Each view is mapped at exactly the unmanaged size of its struct: MMFHeaderV3 for the
        /// render view and MMFDeviceIndex for the index view.
        /// </summary>
        private static unsafe int mmfSize = sizeof(MMF.V3.MMFHeaderV3);
        private static unsafe int mmfIndexSize = sizeof(MMF.V3.MMFDeviceIndex);

        Size renderingSize;

        DateTime lastReadingChange;
        int lastReadCount = 0;

        unsafe public GenericMMFServiceV3()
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
        /// <summary>
        /// Raw address of the pinned index view, or null when none is mapped; it becomes invalid
        /// after CloseIndexMMF.
        /// </summary>
        public override unsafe IntPtr GetIndexPointer()
        {
            return (IntPtr)indexpointer;
        }
        public override unsafe void SetMMFContent(IntPtr source, int length)
        {
            Native.memcpy((IntPtr)pointer, source, (UIntPtr)length);
        }

        /// <summary>
        /// Attempts to close BOTH render MMF AND index MMF, to be used on disconnect/plugin-destroy
        /// </summary>
        unsafe private void CloseAllMMF()
        {
            // Clears SimHubConnected while the render view is still mapped, so the flag is written
            // before unmapping.
            if ((IntPtr)pointer != IntPtr.Zero)
            {
                var mmfheader = (MMFHeaderV3*)pointer;
                mmfheader->SimHubConnected = false;
            }

            CloseDisplayMMF();
            CloseIndexMMF();

            MMFHelper?.Dispose();
            // A new MMFHelper replaces the disposed one, so a later connect on this instance has a
            // usable helper.
            MMFHelper = new MMFHelper();

            if (MutexHelper2 != null)
                MutexHelper2.ReleaseMutex();
        }

        /// <summary>
        /// Attempts to close index MMF
        /// </summary>
        unsafe private void CloseIndexMMF()
        {
            // Pointer first, then ReleasePointer to undo AcquirePointer, then accessor and
            // mapping; nulling each field makes a second call a no-op.
            indexpointer = null;
            indexaccessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            indexaccessor?.Dispose();
            indexaccessor = null;

            indexmmf?.Dispose();
            indexmmf = null;
        }

        /// <summary>
        /// Attempts to close render MMF
        /// </summary>
        unsafe private void CloseDisplayMMF()
        {
            pointer = null;
            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor?.Dispose();
            accessor = null;

            mmf?.Dispose();
            mmf = null;
        }

        /// <summary>
        /// Close all MMF, do not attempt to open from index MMF. To be called on plugin dispose
        /// </summary>
        public unsafe override bool CloseDisplay()
        {
            try
            {
                CloseAllMMF();
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Open Index MMF only
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private unsafe bool OpenIndexMMF(ConnectRequest request)
        {

            try
            {
                // A null result makes OpenIndexMMF return false, and ConnectToScreen then returns
                // an empty ConnectionResult.
                indexmmf = MemoryMappedFileExtensions.TryOpenIfExists(IndexMMFName(request), MemoryMappedFileRights.ReadWrite, System.IO.HandleInheritability.None);
                if (indexmmf == null) return false;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception("Could not connect to " + "index MMF");
            }
            // Maps exactly sizeof(MMFDeviceIndex) bytes read/write and pins indexpointer to it.
            indexaccessor = indexmmf.CreateViewAccessor(0, mmfIndexSize, MemoryMappedFileAccess.ReadWrite);
            indexaccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref indexpointer);

            return true;

        }
        /// <summary>
        /// Open RENDER MMF ONLY, do not open index
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private unsafe bool OpenMMF(ConnectRequest request, DeviceEntry* device)
        {

            try
            {
                // The render mapping name comes from the entry's two identifiers; for family AB
                // with identifiers 3 and 7 it is SimHubDashRenderV3AB_3_7.
                mmf = MemoryMappedFileExtensions.TryOpenIfExists(MMFName(request, device), MemoryMappedFileRights.ReadWrite, System.IO.HandleInheritability.None);
                if (mmf == null) return false;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception("Could not connect to " + "render MMF");
            }


            accessor = mmf.CreateViewAccessor(0, mmfSize, MemoryMappedFileAccess.ReadWrite);
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

            return true;
        }
        private static unsafe string MMFName(ConnectRequest request, DeviceEntry* device)
        {
            return device->GetMMFName(request.HardwareFamilyId);

        }

        private static string IndexMMFName(ConnectRequest request) //global, no device parameter
        {
            return MMFDeviceIndexHelper.IndexMMFName(request.HardwareFamilyId);
        }

        [MonitorAspect]
        public override unsafe ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            ConnectionResult result = null;
            int requestedLedCount = 0;
            // A missing LEDsCount key leaves requestedLedCount at 0.
            if (request.ExtraParamameters.TryGetValue("LEDsCount", out var ledcount))
            {
                requestedLedCount = Convert.ToInt32(ledcount);
            }
            try
            {
                // Closing first means a reconnect never keeps the previous device's views mapped.
                CloseAllMMF();

                if (OpenIndexMMF(request)) //Try to connect via the device index MMF, and walk over it's elements
                {
                    var index = (MMFDeviceIndex*)indexpointer;

                    MMFDeviceIndexHelper.ForEachDevice(index, (DeviceEntry* device) =>
                    {
                        if (device->Available)
                        {

                            // Compares the entry's ASCII device ID, read up to 64 bytes or its
                            // first zero byte, with targetMatchingID using ordinal string
                            // equality.
                            if (request.targetMatchingID == device->GetDeviceID())
                            {
                                //Support single device
                                if (OpenMMF(request, device))
                                {
                                    // A result is built only when the render mapping opened; a
                                    // matching entry whose mapping cannot be opened leaves result
                                    // null.
                                    result = new ConnectionResult();
                                    result.Connected = true;
                                    result.DisplayId = device->GetDeviceID();
                                    result.ExtraInfos = "";
                                    result.ModelName = device->GetDeviceInfo();
                                }
                            }
                        }
                    });
                    // Without a match an empty result is still created, so the discovered list
                    // below is filled even when nothing connected.
                    if (result == null)
                    {
                        result = new ConnectionResult();
                    }

                    // Second pass adds the ID of every available entry, the connected one
                    // included.
                    MMFDeviceIndexHelper.ForEachDevice(index, (DeviceEntry* device) =>
                    {
                        if (device->Available)
                            result.DiscoveredIds.Add(device->GetDeviceID());
                    });
                }
            }
            catch
            {
            }

            // Return an empty result if no device was found.
            return result ?? new ConnectionResult();
        }

        private class CommandPointer
        {
            public unsafe ActionCommand* Command;
        }

        /// <summary>
        /// Raises the command only while RequestActive is set; Reset then clears it so the request
        /// is not raised twice.
        /// </summary>
        private unsafe void ProcessCommand(ActionCommand* navigationCommand )
        {
            if (navigationCommand->RequestActive)
            {
                RaiseCommandTriggered((int)navigationCommand->Action);
                navigationCommand->Reset();
            }
        }

        /// <summary>
        /// Reads the render header through pointer without a null check, so it needs a successful
        /// connect; only a change in pressed state or coordinates raises an event, carrying the
        /// point while pressed and null otherwise.
        /// </summary>
        public unsafe override bool PollTouch()
        {
            MMFHeaderV3* sharedMmfHeader = (MMFHeaderV3*)pointer;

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

        bool CursorPressed;
        int CursorCoordinatesX;
        int CursorCoordinatesY;

        Color[] lastColors;
        DateTime lastLedsWrite = DateTime.MinValue;

       
        public unsafe override bool SetBrightness(int brightness)
        {
            MMFHeaderV3* sharedMmfHeader = (MMFHeaderV3*)pointer;
            // Writes DisplayBrightness only when a render view is mapped; the call returns true
            // either way.
            if (sharedMmfHeader != null)
            {
                sharedMmfHeader->DisplayBrightness = brightness;
            }
            return true;
        }
    }
}
