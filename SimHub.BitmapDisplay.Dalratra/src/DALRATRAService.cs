/*
 * Drives DALRATRA USB LCD screens through libusb. ConnectToScreen scans matching devices, holds a
 * named per-port mutex and the USB handle of the first free screen that matches, and sets up
 * change detection sized to that screen. Draw reads each two-bytes-per-pixel frame from the
 * memory-mapped file named in the request and sends it as a control transfer carrying a header,
 * then a bulk transfer on endpoint 0x02. It sends either the whole frame or only the changed
 * rectangles, LZ4-compressed when allowed. Brightness, LEDs, clearing and an optional
 * touch-polling thread all reuse the same open handle until CloseDisplay releases it, and
 * DalratraVersionParser turns version strings into comparable numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SimHub.BitmapDisplay.Core;
using static SimHub.Logging;
using LibUsbIs8and16Bits = SimHub.LibUsbNative.Interop.Windows.LibUsbWindows;
using K4os.Compression.LZ4;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.LibUsbNative.Interop;
using Newtonsoft.Json;
using System.Dynamic;

namespace SimHub.BitmapDisplay.Dalratra
{
    public class DALRATRAService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        private LibUsbIs8and16Bits LibUsbWindows = new LibUsbIs8and16Bits();
        MMFHelper MMFHelper = new MMFHelper();
        private DALRATRAInterface DALRATRAInterface = new DALRATRAInterface();

        public bool PartialDrawsEnabled { get; private set; } = true;
        public bool CompressionEnabled { get; private set; } = true;

        public bool NoPicture() { return true; }

        public DALRATRAInstanceInfo CurrentInstanceInfos { get; private set; }
        private nint OpenedDisplay { get; set; }

        public int LedCount { get; private set; }

        /// <summary>
        /// Scratch output for LZ4 in Draw, reused by every frame and region; its 2 MiB length is
        /// the capacity passed to each encode call.
        /// </summary>
        byte[] compressedData = new byte[2 * 1024 * 1024];
        Queue<double> compressionHistory = new Queue<double>();
        Queue<double> compressionVSNoPartialHistory = new Queue<double>();
        /// <summary>
        /// Turns a negative libusb result into an exception carrying the code, so a failed call
        /// aborts the Draw or connect step in progress; zero and positive results pass through.
        /// </summary>
        private void CheckResult(Result result)
        {
            if (result < 0)
            {
                if (result < 0)
                {
                    throw new Exception("DALRATRA USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result);
                }
            }
        }

        public const int DalratraProductId = 0x1004;
        public const int DalratraVendorId = 0xc872;

        /// <summary>
        /// Blanks the display, waits a millisecond, then, if LEDs were configured at connect,
        /// passes an empty colour list so the LED refresh also runs.
        /// </summary>
        public bool ClearScreen()
        {
            DALRATRAInterface.ClearScreen(OpenedDisplay, CurrentInstanceInfos.Model);
            Thread.Sleep(1);
            if (LedCount > 0)
            {
                SendLeds(new Color[0]);
            }
            return true;
        }
        /// <summary>
        /// A display counts as open while a USB handle is kept; ConnectToScreen sets it and
        /// CloseDisplay zeroes it.
        /// </summary>
        public bool IsOpen()
        {
            return OpenedDisplay != IntPtr.Zero;
        }
        bool isClosing = false;
        Thread touchThread;
        /// <summary>
        /// Raising isClosing first makes pollTouch leave its loop, and joining that thread before
        /// releasing interface 0 and closing the handle keeps touch reads off a closed handle.
        /// Errors are only logged; the finally block zeroes the handle and clears the flag in every
        /// case, so the instance can connect again.
        /// </summary>
        public bool CloseDisplay()
        {
            isClosing = true;
            try
            {
                touchThread?.Join();

                MutexHelper.ReleaseMutex();
                if (OpenedDisplay != IntPtr.Zero)
                {
                    LibUsbWindows.libusb_release_interface(OpenedDisplay, 0);
                    LibUsbWindows.libusb_close(OpenedDisplay);
                }
                CurrentInstanceInfos = null;
            }
            catch (Exception e)
            {
                Current.Error(e.ToString());
            }
            finally
            {
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }
            return true;
        }

        /// <summary>
        /// Opens the first DALRATRA screen whose id is request.screenId (any screen when null) and
        /// that no other process holds; every screen seen is listed in DiscoveredIds. The port
        /// mutex and the USB handle stay held until CloseDisplay.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to dalratra " + request.screenId);
            var result = new ConnectionResult();
            // Optional overrides: "pid" and "vid" replace the default USB ids and "LEDsCount" sets
            // how many LEDs are driven; missing keys fall back to the constants and zero LEDs.
            var extra = request.ExtraParamameters ?? new Dictionary<string, object>();
            var productId = Convert.ToUInt16(extra.TryGetValue("pid", out var pid) ? pid : DalratraProductId);
            var vendorId = Convert.ToUInt16(extra.TryGetValue("vid", out var vid) ? vid : DalratraVendorId);
            var ledCount = extra.TryGetValue("LEDsCount", out var leds) ? Convert.ToInt32(leds) : 0;

            // The callback runs once per matching device; the returned count is used only for the
            // log message below.
            var scannedDevices = LibUsbWindows.libusb_get_device_list(ContextFactory.DefaultContext, vendorId, productId, deviceHandle =>
            {
                if (deviceHandle == IntPtr.Zero)
                {
                    return;
                }
                var connection = IntPtr.Zero;
                try
                {
                    var portSignature = LibUsbWindows.GetPortSignature(deviceHandle);
                    Log("Scanning port " + portSignature);
                    // The mutex name combines product id, vendor id and port signature, so a port
                    // another process holds is skipped after 500 ms instead of being opened twice.
                    MutexHelper.ForceCreateSharableMutex("DalratraSimhub" + productId + "," + vendorId + "," + portSignature);
                    if (!MutexHelper.WaitForMutex(500))
                    {
                        Log("Port was busy " + portSignature);
                        MutexHelper.ReleaseMutex();
                        return;
                    }
                    LibUsbWindows.libusb_open(deviceHandle, out connection);
                    if (connection == IntPtr.Zero)
                    {
                        Log("Could not open port " + portSignature);
                        MutexHelper.ReleaseMutex();
                        return;
                    }
                    // Interface 0 is claimed before any command is sent; a negative result throws
                    // into the catch below, which closes this connection.
                    CheckResult(LibUsbWindows.libusb_claim_interface(connection, 0));
                    CheckResult(LibUsbWindows.libusb_set_interface_alt_setting(connection, 0, 0));

                    var instanceInfos = DALRATRAInterface.GetInstanceInfos(connection);
                    var screenId = DALRATRAInterface.GetScreenId(connection);
                    Log("Found screen " + screenId);
                    result.DiscoveredIds.Add(screenId);

                    // Only the first matching screen is kept; once OpenedDisplay is set, later
                    // devices are read for their id and released, so DiscoveredIds still lists
                    // every screen that answered.
                    if (OpenedDisplay == IntPtr.Zero && (request.screenId == null || screenId == request.screenId))
                    {
                        var model = instanceInfos.Model;
                        DALRATRAInterface.SetLedPack(instanceInfos.BoardModel);
                        // The screen is woken and the model's flip applied before any frame is
                        // sent; LEDs are initialised only when a count above zero was requested.
                        DALRATRAInterface.QuitSleep(connection);
                        DALRATRAInterface.Flip(connection, model);
                        if (ledCount > 0)
                        {
                            DALRATRAInterface.InitLeds(connection);
                        }

                        CurrentInstanceInfos = instanceInfos;
                        OpenedDisplay = connection;
                        LedCount = ledCount;
                        // The frame rows run along the long side in landscape, as the full-frame
                        // header in Draw lays them out.
                        ChangesDetector = model.Landscape ? new ChangeDetector16Bits(model.Width, model.Height) : new ChangeDetector16Bits(model.Height, model.Width);
                        // Sized for a full frame at two bytes per pixel, so any changed rectangle
                        // fits when Draw packs its rows here.
                        partialBuffer = new byte[model.Width * model.Height * 2];
                        // Resetting these makes the next Draw send a whole frame and the next
                        // SetBrightness reach the device, whatever an earlier connection left.
                        isFirstFrame = true;
                        oldbrightness = -1;

                        result.DisplayWidth = model.Width;
                        result.DisplayHeight = model.Height;
                        result.DisplayId = screenId;
                        result.AvailableLedCount = ledCount;
                        result.ExtraInfos = JsonConvert.SerializeObject(model);
                        result.ModelName = model.ModelName + " (Screen 0x" + instanceInfos.Screen + ", Firmware Ver. " + instanceInfos.FirmwareVersion + ")";
                        result.Connected = true;

                        if (request.EnableTouch)
                        {
                            // A background thread, so the poller never keeps the process alive on
                            // its own.
                            touchThread = new Thread(pollTouch) { IsBackground = true, Name = "DALRATRA touch" };
                            touchThread.Start();
                        }
                        return;
                    }

                    // A screen that was read but not chosen is handed back: interface released,
                    // handle closed, port mutex freed.
                    LibUsbWindows.libusb_release_interface(connection, 0);
                    LibUsbWindows.libusb_close(connection);
                    MutexHelper.ReleaseMutex();
                }
                catch (Exception e)
                {
                    Log("Could not use screen : " + e.Message);
                    MutexHelper.ReleaseMutex();
                    // The kept handle stays open; only a connection that was opened but not kept
                    // is closed here.
                    if (connection != IntPtr.Zero && connection != OpenedDisplay)
                    {
                        LibUsbWindows.libusb_close(connection);
                    }
                }
            });

            if (scannedDevices == 0)
            {
                Log("No DALRATRA LCD found");
            }
            return result;
        }

        byte[] partialBuffer;
        int oldbrightness = -1;

        bool isFirstFrame;
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        /// <summary>
        /// Chooses between one whole-frame send and one send per changed rectangle, each a header
        /// control transfer followed by a bulk transfer of pixel data. The frame is Width*Height*2
        /// bytes of the memory-mapped file named in the request.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            int resultSize = 0;
            int resultSizeAfterLZ4 = 0;

            try
            {
                // The caller's thread priority is saved, set to Normal for the transfers and
                // restored in the finally block.
                var priority = System.Threading.Thread.CurrentThread.Priority;
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Normal;

                var mmfPtr = MMFHelper.GetPointer(drawRequest.MMFName);
                try
                {
                    // Whole frames go out on V7B boards, when partial draws are off or the screen
                    // disallows them, and on the first frame after connecting, which isFirstFrame
                    // marks.
                    if (CurrentInstanceInfos.BoardModel == BoardModel.V7B || !PartialDrawsEnabled || !CurrentInstanceInfos.AllowPartialUpdates || isFirstFrame)
                    {
                        if (CurrentInstanceInfos.AllowLZ4 && CompressionEnabled)
                        {
                            // The compressed whole frame reuses the partial-draw header at origin
                            // 0,0, sized with the long side first in landscape, as the change
                            // detector is.
                            var header = CurrentInstanceInfos.Model.Landscape ? DALRATRAInterface.GetPartialDrawCommand(CurrentInstanceInfos.Model.Width, CurrentInstanceInfos.Model.Height, 0, 0) :
                                DALRATRAInterface.GetPartialDrawCommand(CurrentInstanceInfos.Model.Height, CurrentInstanceInfos.Model.Width, 0, 0);
                            fixed (byte* buffer = compressedData)
                            {
                                var encodedLength = LZ4Codec.Encode(mmfPtr, CurrentInstanceInfos.Model.Width * CurrentInstanceInfos.Model.Height * 2, buffer, compressedData.Length, LZ4Level.L03_HC);
                                resultSizeAfterLZ4 += encodedLength;

                                // Byte 0 is replaced and bytes 2 to 5 take the encoded length as a
                                // UInt32 in machine byte order, so the screen knows how many
                                // compressed bytes follow; this compressed header is sent as 14
                                // bytes.
                                header[0] = 0x04;
                                Array.Copy(BitConverter.GetBytes((UInt32)encodedLength), 0, header, 2, 4);

                                CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 0xB0, 0, 0, header, 14, 2000));
                                CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 0x02, (IntPtr)buffer, encodedLength, out int actualLength, 5000));
                            }
                        }
                        else
                        {
                            // Uncompressed whole frames use a separate 6-byte stream header and
                            // send straight from the shared memory, with no copy.
                            var header = DALRATRAInterface.GetBitmapStreamCommandHeader(CurrentInstanceInfos.Model);


                            CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 0xB0, 0, 0, header, 6, 2000));

                            CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 0x02, (IntPtr)mmfPtr, CurrentInstanceInfos.Model.Width * CurrentInstanceInfos.Model.Height * 2, out int actualLength, 5000));
                        }
                    }
                    else
                    {
                        // The regions returned after comparing the new frame each get their own
                        // header and bulk transfer.
                        ChangesDetector.Compare((IntPtr)mmfPtr);
                        var changes = ChangesDetector.GetChangedRegions();

                        fixed (byte* partialBufferFixed = partialBuffer)
                        {
                            if (changes.Count == 0)
                            {
                                // With no change for over two seconds a 5x5 area at the origin is
                                // sent anyway, so an update goes out at least every two seconds;
                                // any sent region restarts that timer.
                                if ((DateTime.UtcNow - lastchange).TotalSeconds > 2)
                                {
                                    changes.Add(new ChangeDetector16Bits.ChangedArea { Rect = new System.Drawing.Rectangle(0, 0, 5, 5) });
                                }
                            }

                            if (changes.Count > 0)
                            {
                                lastchange = DateTime.UtcNow;
                            }

                            foreach (var change in changes)
                            {
                                var header = DALRATRAInterface.GetPartialDrawCommand(change.Rect.Width, change.Rect.Height, change.Rect.X, change.Rect.Y);

                                // Source rows have a stride of ChangesDetector.Width pixels;
                                // destination rows are packed at the rectangle width. Example:
                                // X=10, Y=4, width 3 on an 800-pixel-wide detector copies 6 bytes
                                // for h=0 from byte (4*800+10)*2 = 6420 to byte 0.
                                for (int h = 0; h < change.Rect.Height; h++)
                                {
                                    var actualY = h + change.Rect.Y;
                                    memcpy((IntPtr)partialBufferFixed + (h * change.Rect.Width * 2), (IntPtr)mmfPtr + (actualY * ChangesDetector.Width + change.Rect.X) * 2, (UIntPtr)(UInt32)(change.Rect.Width * 2));
                                }
                                var rawLength = change.Rect.Width * change.Rect.Height * 2;
                                resultSize += rawLength;


                                // Marking edits only the copied pixels, so the shared frame and
                                // the detector's state are untouched.
                                if (drawRequest.ShowDirtyRects)
                                {
                                    MarkRegionBorders(change);
                                }

                                if (CurrentInstanceInfos.AllowLZ4 && CompressionEnabled)
                                {
                                    // Each region is compressed from offset 0 of partialBuffer
                                    // into compressedData, and both buffers are reused by the next
                                    // region.
                                    var encodedLength = LZ4Codec.Encode(partialBuffer, 0, rawLength, compressedData, 0, compressedData.Length, LZ4Level.L03_HC);
                                    resultSizeAfterLZ4 += encodedLength;

                                    header[0] = 0x04;
                                    Array.Copy(BitConverter.GetBytes((UInt32)encodedLength), 0, header, 2, 4);

                                    fixed (byte* buffer = compressedData)
                                    {
                                        CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 0xB0, 0, 0, header, 14, 2000));
                                        CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 0x02, (IntPtr)buffer, encodedLength, out int actualLength, 5000));
                                    }
                                }
                                else
                                {
                                    // Uncompressed regions send the 12-byte header unchanged, then
                                    // the packed rows.
                                    CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 0xB0, 0, 0, header, 12, 2000));
                                    CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 0x02, (IntPtr)partialBufferFixed, rawLength, out int actualLength, 5000));
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.Priority = priority;
                    // Cleared even when a transfer threw, so a failed first frame is not retried
                    // as a whole frame.
                    isFirstFrame = false;
                }

                return true;
            }
            catch
            {
                // Any failure releases the port mutex and is rethrown to the caller.
                MutexHelper.ReleaseMutex();
                throw;
            }
        }
        /// <summary>
        /// Time the last region was sent by a partial draw; the two-second resend in Draw measures
        /// from it.
        /// </summary>
        DateTime lastchange = DateTime.UtcNow;
        /// <summary>
        /// Overwrites the outline of the packed rectangle in partialBuffer: each border pixel's
        /// first byte keeps its top five bits and its second byte becomes 0b00011111. Pixel (row,
        /// col) starts at byte (row*Width+col)*2.
        /// </summary>
        private void MarkRegionBorders(ChangeDetector16Bits.ChangedArea region)
        {
            for (int col = 0; col < region.Rect.Width; col++)
            {
                partialBuffer[col * 2] &= 0b11111000;
                partialBuffer[col * 2 + 1] = 0b00011111;
            }

            for (int row = 0; row < region.Rect.Height; row++)
            {
                partialBuffer[row * region.Rect.Width * 2] &= 0b11111000;
                partialBuffer[row * region.Rect.Width * 2 + 1] = 0b00011111;

                partialBuffer[row * region.Rect.Width * 2 + (region.Rect.Width - 1) * 2] &= 0b11111000;
                partialBuffer[row * region.Rect.Width * 2 + 1 + (region.Rect.Width - 1) * 2] = 0b00011111;
            }

            // Offset of the bottom row; for a height of 1 it is 0 and the top row is marked again.
            var lastRowOffset = region.Rect.Width * (region.Rect.Height - 1) * 2;
            for (int col = 0; col < region.Rect.Width; col++)
            {

                partialBuffer[lastRowOffset + col * 2] &= 0b11111000;
                partialBuffer[lastRowOffset + col * 2 + 1] = 0b00011111;
            }
        }

        /// <summary>
        /// Passes the colours along with the LED count fixed at connect.
        /// </summary>
        public bool SendLeds(Color[] colors)
        {
            DALRATRAInterface.RefreshLeds(OpenedDisplay, colors.ToList(), LedCount);
            return true;
        }

        /// <summary>
        /// Only a change of value reaches the device, with 10 ms pauses around it; oldbrightness is
        /// -1 after connecting, so the first value is always sent.
        /// </summary>
        public bool SetBrightness(int brightness)
        {
            if (oldbrightness != brightness)
            {
                Thread.Sleep(10);
                DALRATRAInterface.SetBacklight(OpenedDisplay, brightness);
                Thread.Sleep(10);
                oldbrightness = brightness;
            }
            return true;
        }

        /// <summary>
        /// Polls until the handle is zeroed or CloseDisplay sets isClosing. When a reply reports an
        /// event, a point is mapped through the model's touch processor and raised, and a null
        /// point raises null. Any exception is logged and ends the thread; nothing here restarts
        /// it.
        /// </summary>
        private void pollTouch()
        {
            while (OpenedDisplay != IntPtr.Zero && !isClosing)
            {
                try
                {
                    var res = DALRATRAInterface.GetTouchData(OpenedDisplay, CurrentInstanceInfos.Model);
                    if (res.Item1)
                    {
                        if (res.Item2 != null)
                        {
                            RaiseTouchChanged(CurrentInstanceInfos.Model.TouchProcessor.Transform(res.Item2.Value, CurrentInstanceInfos.Model));
                        }
                        else
                        {
                            RaiseTouchChanged(null);
                        }
                    }
                }
                catch (Exception e)
                {
                    Current.Info("DALRATRA touch thread unexpectedly exited " + e);
                    break;
                }
            }
        }


        /// <summary>
        /// Created per connection with rows along the long side; Draw uses its Width as the row
        /// stride of the shared frame.
        /// </summary>
        public ChangeDetector16Bits ChangesDetector { get; private set; }
    }



    /// <summary>
    /// Parses version strings such as 1.2.3b4_suffix into four numbers and compares them.
    /// </summary>
    public class DalratraVersionParser
    {
        /// <summary>
        /// Lets a plain string stand wherever a parser is expected, as in CompareToVersion.
        /// </summary>
        public static implicit operator DalratraVersionParser(string version)
        {
            return new DalratraVersionParser(version);
        }

        public DalratraVersionParser(string version)
        {
            Version = version;
            Major = GetVersionPart(0);
            Minor = GetVersionPart(1);
            Revision = GetVersionPart(2);
            BetaVersion = GetVersionPart(3);
        }

        /// <summary>
        /// Everything from the first underscore is dropped and .0.0.0.0 appended so missing parts
        /// read as zero; the rest is split on dots and 'b'. Example: "1.2.3b4_x" gives 1, 2, 3, 4
        /// and "2.5" gives 2, 5, 0, 0. A non-numeric piece makes int.Parse throw in the
        /// constructor.
        /// </summary>
        private int GetVersionPart(int part)
        {
            var onlyVersion = Version.Split('_').First() + ".0.0.0.0";
            return onlyVersion.Split(new char[] { '.', 'b' }, StringSplitOptions.RemoveEmptyEntries).Select(i => int.Parse(i)).ToList()[part];
        }

        /// <summary>
        /// The beta suffix is shown only when above zero: 1.2.3b4 prints as 1.2.3b4, 1.2.3b0 as
        /// 1.2.3.
        /// </summary>
        public string GetVersionAsString()
        {
            string val = $"{Major}.{Minor}.{Revision}";
            if(BetaVersion > 0)
            {
                val += $"b{BetaVersion}";
            }
            return val;
        }
        public int Major { get; }
        public int Minor { get; }
        public int Revision { get; }
        public int BetaVersion { get; }
        /// <summary>
        /// A release, beta 0, counts as 255 so it sorts above any beta of the same version.
        /// </summary>
        private int BetaVersionEx => BetaVersion == 0 ? 255 : BetaVersion;
        public string Version { get; }

        /// <summary>
        /// Packs the parts eight bits apart. Example: 1.2.3 gives
        /// (1&lt;&lt;24)+(2&lt;&lt;16)+(3&lt;&lt;8)+255, above 1.2.3b4, which ends in +4. The order
        /// holds only while Minor, Revision and beta stay below 256.
        /// </summary>
        private ulong ToUlong()
        {
            return ((UInt64)Major << 24) + ((UInt64)Minor << 16) + ((UInt64)Revision << 8) + ((UInt64)BetaVersionEx);
        }

        public int CompareToVersion(string versionb)
        {
            return Compare(this, versionb);
        }



        /// <summary>
        /// Returns 1, -1 or 0 as a is newer, older or equal by packed value, so 1.2.3 and 1.2.3b255
        /// compare equal.
        /// </summary>
        public static int Compare(DalratraVersionParser a, DalratraVersionParser b)
        {
            var versionA = a.ToUlong();
            var versionB = b.ToUlong();
            if (versionA > versionB)
            {
                return 1;
            }
            else if(versionA < versionB)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Board variants reported by the screen; V7B boards never take the partial-draw path in Draw.
    /// </summary>
    public enum BoardModel
    {
        V7B = 0,
        MPRO = 1,
    }
}
