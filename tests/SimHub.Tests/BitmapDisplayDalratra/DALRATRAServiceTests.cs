using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.Dalratra;
using SimHub.LibUsbNative;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows.Model;
using Xunit;

namespace SimHub.Tests.BitmapDisplayDalratra
{
    /// <summary>
    /// Stands in for libusb with one screen of the given ids attached, answering the I2C register reads that the
    /// AlnoNor and DALRATRA boards share: model/screen 4, version 2, id A1-…-A8.
    /// </summary>
    public class FakeScreenUsb : ILibUsbApi
    {
        /// <summary>
        /// These values are only handed out and passed back. The LED test gives 0x99 straight to
        /// InitLeds.
        /// </summary>
        private static readonly IntPtr Device = (IntPtr)0x10;
        private static readonly IntPtr Handle = (IntPtr)0x99;
        private readonly ushort vendorId;
        private readonly ushort productId;
        /// <summary>
        /// Set by the last 0xB5 write; a 0xB7 read answers for this register.
        /// </summary>
        private byte selectedRegister;
        public readonly ConcurrentQueue<byte[]> Bulk = new ConcurrentQueue<byte[]>();
        public readonly ConcurrentQueue<byte[]> Touches = new ConcurrentQueue<byte[]>();
        public readonly ConcurrentQueue<byte[]> I2CWrites = new ConcurrentQueue<byte[]>();
        public volatile bool Closed;

        public FakeScreenUsb(ushort vendorId, ushort productId)
        {
            this.vendorId = vendorId;
            this.productId = productId;
        }

        public Result libusb_init(out IntPtr context) { context = IntPtr.Zero; return Result.LIBUSB_SUCCESS; }

        public IntPtr libusb_get_device_list(IntPtr context, out IntPtr list)
        {
        // One device and then a null entry that ends the list; the count returned is 1.
        // libusb_free_device_list frees it.
        list = Marshal.AllocHGlobal(IntPtr.Size * 2);
        Marshal.WriteIntPtr(list, Device);
        Marshal.WriteIntPtr(list, IntPtr.Size, IntPtr.Zero);
        return (IntPtr)1;
        }

        public void libusb_free_device_list(IntPtr list, int unrefDevices) => Marshal.FreeHGlobal(list);

        public Result libusb_get_device_descriptor(IntPtr device, out DeviceDescriptor descriptor)
        {
        descriptor = new DeviceDescriptor { idVendor = vendorId, idProduct = productId };
        return Result.LIBUSB_SUCCESS;
        }

        public byte libusb_get_bus_number(IntPtr device) => 1;
        /// <summary>
        /// One port number, 2, on bus 1.
        /// </summary>
        public int libusb_get_port_numbers(IntPtr device, byte[] portNumbers, int portNumbersLength) { portNumbers[0] = 2; return 1; }
        public Result libusb_open(IntPtr device, out IntPtr handle) { handle = Handle; return Result.LIBUSB_SUCCESS; }
        public void libusb_close(IntPtr handle) => Closed = true;
        public Result libusb_claim_interface(IntPtr handle, int interfaceNumber) => Result.LIBUSB_SUCCESS;
        public Result libusb_release_interface(IntPtr handle, int interfaceNumber) => Result.LIBUSB_SUCCESS;
        public Result libusb_set_interface_alt_setting(IntPtr handle, int interfaceNumber, int alternateSetting) => Result.LIBUSB_SUCCESS;

        public Result libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout)
        {
        if (request == 0xB5)
        {
            // Byte 4 of the write is the register that the next read answers for.
            selectedRegister = data[4];
            I2CWrites.Enqueue(data.Take(length).ToArray());
        }
        if (request == 0xB7)
        {
            // Answers go from byte 1: model 4 for register 0xFC, version 2 for 0xF8, and the eight
            // id bytes for 0xF0.
            if (selectedRegister == 0xFC)
            BitConverter.GetBytes(4).CopyTo(data, 1);
            else if (selectedRegister == 0xF8)
            BitConverter.GetBytes(2).CopyTo(data, 1);
            else if (selectedRegister == 0xF0)
            new byte[] { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7, 0xA8 }.CopyTo(data, 1);
        }
        // A non-negative result counts the bytes moved, as libusb's control transfer reports, so
        // the whole length counts as done.
        return (Result)length;
        }

        public Result libusb_bulk_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout)
        {
        // Copied into a managed array because the pointer refers to the caller's buffer.
        var copy = new byte[length];
        Marshal.Copy(data, copy, 0, length);
        Bulk.Enqueue(copy);
        transferred = length;
        return Result.LIBUSB_SUCCESS;
        }

        public Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout)
        {
        transferred = 0;
        // With no touch queued, this answers with a timeout after 5 ms, so repeated polling does
        // not spin.
        if (!Touches.TryDequeue(out var report))
        {
            Thread.Sleep(5);
            return Result.LIBUSB_ERROR_TIMEOUT;
        }
        Marshal.Copy(report, 0, data, report.Length);
        transferred = report.Length;
        return Result.LIBUSB_SUCCESS;
        }
    }


    /// <summary>
    /// Tests that swap the static LibUsbLibrary.Api share this collection so they never run in
    /// parallel.
    /// </summary>
    [Collection("LibUsbLibrary.Api")]
    public class DALRATRAServiceTests
    {
        [Fact]
        public void ConnectedScreenGetsTheFrameAndReportsTouch()
        {
            // 800 × 480 at 2 bytes per pixel = 768000 bytes.
            const int frameSize = 800 * 480 * 2;
            var usb = new FakeScreenUsb(0xc872, 0x1004);
            var previous = LibUsbLibrary.Api;
            LibUsbLibrary.Api = usb;
            // A fresh name per run, so the named mapping never meets one left by another run.
            var frameName = "SimHubDashBuffer" + Guid.NewGuid();
            try
            {
                using (var frame = MemoryMappedFile.CreateNew(frameName, frameSize))
                using (var frameView = frame.CreateViewAccessor())
                {
                    // Marks the first and last bytes to show that the whole frame goes out
                    // unchanged in one bulk transfer.
                    frameView.Write(0, (byte)0x5A);
                    frameView.Write(frameSize - 1, (byte)0xA5);
                    var proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<DALRATRAService>>(false, false);
                    try
                    {
                        var service = proxy.Service;
                        var touches = new BlockingCollection<Point?>();
                        service.TouchChange += p => touches.Add(p);

                        // The id is the eight bytes read from register 0xF0, joined by dashes.
                        var result = service.ConnectToScreen(new ConnectRequest { EnableTouch = true });
                        Assert.True(result.Connected);
                        Assert.Equal("A1-A2-A3-A4-A5-A6-A7-A8", result.DisplayId);
                        Assert.Equal((800, 480), (result.DisplayWidth, result.DisplayHeight));
                        Assert.StartsWith("DALRATRA-4NDNV7B", result.ModelName);

                        Assert.True(service.Draw(new DrawRequest { MMFName = frameName }));
                        Assert.True(usb.Bulk.TryDequeue(out var sent));
                        Assert.Equal(frameSize, sent.Length);
                        Assert.Equal((0x5A, 0xA5), (sent[0], sent[frameSize - 1]));

                        // Press reported at raw x=100, y=300: the screen turns it to (800-300, 100).
                        usb.Touches.Enqueue(new byte[] { 0, 0, 0, 0x00, 100, 0x01, 0x2C });
                        // The report holds x at bytes 3-4 and y at bytes 5-6, high byte first. It
                        // arrives asynchronously, so the test waits up to 5 s.
                        Assert.True(touches.TryTake(out var point, 5000));
                        Assert.Equal(new Point(500, 100), point);

                        // Closing releases the USB handle and leaves the display closed.
                        Assert.True(service.CloseDisplay());
                        Assert.True(usb.Closed);
                        Assert.False(service.IsOpen());
                    }
                    finally
                    {
                        proxy.Dispose();
                    }
                }
            }
            finally
            {
                // Put back even on failure, so later tests get the previous API.
                LibUsbLibrary.Api = previous;
            }
        }

        [Fact]
        public void InitLedsTurnsOnTheLedControlRegisters()
        {
            var usb = new FakeScreenUsb(0xc872, 0x1004);
            var previous = LibUsbLibrary.Api;
            LibUsbLibrary.Api = usb;
            try
            {
                var dalratra = new DALRATRAInterface();
                dalratra.SetLedPack(BoardModel.V7B);
                // The same handle that the fake hands out from libusb_open.
                dalratra.InitLeds((IntPtr)0x99);

                // Writes to the LED driver (0x74) replayed on frame page 0, chosen through register 0xFD.
                var page0 = new byte[256];
                // No page is chosen yet, so writes before the first 0xFD select are ignored.
                var page = -1;
                foreach (var write in usb.I2CWrites.Where(w => w[0] == 0x74))
                {
                    // Byte 0 is the driver address, byte 3 the register, and the data starts at
                    // byte 4. Each write lands at its register offset, and 18 registers × 8 bits
                    // give the 144 LEDs.
                    if (write[3] == 0xFD)
                        page = write[4];
                    else if (page == 0)
                        Array.Copy(write, 4, page0, write[3], write.Length - 4);
                }
                // Registers 0x00-0x11 switch the 144 LEDs on.
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 18), page0.Take(18));
            }
            finally
            {
                LibUsbLibrary.Api = previous;
            }
        }
    }
}
