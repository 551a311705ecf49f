/*
 * Exposes one USB screen to the bitmap display host. ConnectToScreen enumerates devices by vendor
 * and product id, takes a per-port named mutex, and opens and claims the first matching device. It
 * keeps the handle in OpenedDisplay and the model in CurrentInstanceInfos. Draw and ClearScreen
 * then send a setup frame followed by bulk pixel data on that handle. CloseDisplay releases the
 * interface, the handle and the mutex. A zero OpenedDisplay marks the closed state, which IsOpen
 * reports and which ConnectToScreen requires before it adopts a device.
 */
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using TaltaZa;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace SimHub.BitmapDisplay.Syvatia
{
    public class SyvatiaLCDService : BitmapDisplayServiceBase
    {
        /// <summary>
        /// Set only while CloseDisplay runs, and cleared in its finally block.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// When not null, this thread is joined at the start of CloseDisplay, before the mutex and
        /// the device are released.
        /// </summary>
        private Thread touchThread;
        private LibUsbWindows LibUsbWindows = new LibUsbWindows();

        // 追踪已经创建过唯一的MMF
        private MMFHelper MMFHelper = new MMFHelper();
        private SyvatiaInterface SyvatiaInterface = new SyvatiaInterface();

        public bool NoPicture()
        {
            return true;
        }

        public SyvatiaInstanceInfo CurrentInstanceInfos { get; private set; }

        /// <summary>
        /// Zero means no screen is open. It is set only after a device has been opened, claimed and
        /// matched in ConnectToScreen.
        /// </summary>
        private IntPtr OpenedDisplay { get; set; }

        private void CheckResult(LibUsbNative.Interop.Result result)
        {
            if (result < 0)
            {
                throw new Exception("AlnoNor LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        public bool ClearScreen()
        {
            // Needs a prior successful ConnectToScreen, because this reads
            // CurrentInstanceInfos.Model.
            SyvatiaInterface.ClearScreen(OpenedDisplay, CurrentInstanceInfos.Model);
            return true;
        }

       

        /// <summary>
        ///  返回屏幕是否已经打开
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return OpenedDisplay != IntPtr.Zero;
        }

        /// <summary>
        ///  关闭屏幕
        /// </summary>
        /// <returns></returns>
        public bool CloseDisplay()
        {
            isClosing = true;
            try
            {
                // The order is: join the thread first, then release the named mutex, then release
                // the interface and close the handle.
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
                Logging.Current.Error(e.ToString());
            }
            finally
            {
                // The handle is reset in finally, so the service reports closed even if a release
                // step threw. Errors are only logged, and the method still returns true.
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }
            return true;
        }

        /// <summary>
        ///  连接到屏幕
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to syvatia screen " + request.screenId);
            var res = new ConnectionResult();

            try
            {
                var infos = DeviceInformations.DeviceInformation.GetDeviceInformation(null);
                // 13588 and 4096 are 0x3514 and 0x1000 in decimal, the same ids passed to libusb
                // below.
                var info = infos.FindByVidPid(13588, 4096);
                // Only WinUSB-bound entries that have a parent are kept, because the parent
                // supplies both the serial number and the port signature used to match libusb
                // devices.
                var syvatiaInfos = info.Where(i => i.DeviceService == "WINUSB" && i.Parent != null).ToList();
                // Every found serial is reported, whether or not it ends up connected.
                res.DiscoveredIds.AddRange(syvatiaInfos.Select(i => i.Parent.SerialNumber).ToList());

                var scannedDevices = 0;
                // The callback runs once per matching device. Its return ends only that device's
                // callback, so later devices are still scanned, and with OpenedDisplay already set
                // they are released and closed again.
                LibUsbWindows.libusb_get_device_list(ContextFactory.DefaultContext, 0x3514, 0x1000, (deviceHandle, deviceDescriptor) =>
                {
                    scannedDevices++;
                    var debugHandle = IntPtr.Zero;

                    if (deviceHandle != IntPtr.Zero)
                    {
                        try
                        {
                            var signature = LibUsbWindows.GetPortSignature(deviceHandle);
                            Log("Scanning port " + signature);

                            // The name holds the ids in decimal plus the port signature, for
                            // example "SyvatiaSimhub13588,4096," followed by the signature, so
                            // each port gets its own mutex name.
                            MutexHelper.ForceCreateSharableMutex($"SyvatiaSimhub{0x3514},{0x1000}," + signature);

                            // If the mutex is not acquired within the 500 wait, the port is logged
                            // as busy and skipped.
                            if (MutexHelper.WaitForMutex(500))
                            {
                                try
                                {
                                    LibUsbWindows.libusb_open(deviceHandle, out debugHandle);
                                    if (debugHandle != IntPtr.Zero)
                                    {
                                        // Interface 0 must be claimed and alt setting 0 selected
                                        // before any transfer. A negative result throws into the
                                        // catch below, which closes the handle.
                                        SyvatiaInterface.CheckResult(LibUsbWindows.libusb_claim_interface(debugHandle, 0));
                                        SyvatiaInterface.CheckResult(LibUsbWindows.libusb_set_interface_alt_setting(debugHandle, 0, 0));

                                        var instanceInfos = SyvatiaInterface.GetInstanceInfos(debugHandle);
                                        var portSignature = LibUsbWindows.GetPortSignature(deviceHandle);
                                        // The port signature links this libusb handle to a
                                        // device-information entry; if nothing matches, the serial
                                        // is null.
                                        var serialNumber = syvatiaInfos.FirstOrDefault(i => i.Parent.PortSignature == portSignature)?.Parent?.SerialNumber;

                                        Log("Found screen " + serialNumber);

                                        if (OpenedDisplay == IntPtr.Zero)
                                        {
                                            // A null screenId takes the first device that opens;
                                            // otherwise only the device whose serial matches is
                                            // taken.
                                            if (request.screenId == null || serialNumber == request.screenId)
                                            {
                                                Log("Connecting to screen " + serialNumber);
                                                Logging.Current.Debug("Connecting to syvatia LCD #" + serialNumber);

                                                res.DisplayWidth = (int)instanceInfos.Model.Height;
                                                res.DisplayHeight = (int)instanceInfos.Model.Width;
                                                res.DisplayId = serialNumber;
                                                res.ExtraInfos = Newtonsoft.Json.JsonConvert.SerializeObject(instanceInfos.Model);

                                                // From here the handle and the port mutex stay held
                                                // while connected, and CloseDisplay is what releases
                                                // them.
                                                CurrentInstanceInfos = instanceInfos;
                                                OpenedDisplay = debugHandle;
                                                res.DisplayId = serialNumber;
                                                res.ModelName = "Syvatia LCD";
                                                res.Connected = true;

                                                return;
                                            }
                                        }

                                        LibUsbWindows.libusb_release_interface(debugHandle, 0);
                                        LibUsbWindows.libusb_close(debugHandle);
                                        MutexHelper.ReleaseMutex();
                                    }
                                    else
                                    {
                                        Log("Could not open port " + signature);
                                    }
                                }
                                finally
                                {
                                    // On success the mutex is kept for the life of the connection.
                                    if (!res.Connected)
                                    {
                                        MutexHelper.ReleaseMutex();
                                    }
                                }
                            }
                            else
                            {
                                Log("Port was busy " + signature);
                                MutexHelper.ReleaseMutex();
                            }
                        }
                        catch { MutexHelper.ReleaseMutex(); if (debugHandle != IntPtr.Zero) { LibUsbWindows.libusb_close(debugHandle); } }
                    }
                });

                // The count includes every device the callback saw, even those that could not be
                // opened or were busy.
                if (scannedDevices == 0)
                {
                    Log("No syvatia LCD found");
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());

                // Errors outside the per-device callback, such as during the device-information
                // lookup, are logged and rethrown.
                throw;
            }


            return res;
        }

        /// <summary>
        ///  绘制屏幕
        /// </summary>
        /// <param name="drawRequest"></param>
        /// <returns></returns>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                // Priority is raised only around the transfer, and the finally below restores it
                // even if a transfer throws.
                var originalPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                

                // The frame size is fixed here rather than read from CurrentInstanceInfos: 854 by
                // 480 at 2 bytes per pixel is 819,840 bytes.
                int h = 480;
                int w = 854;
                var setupData = Packer.PackPCtl(Encoding.ASCII.GetBytes("es_sc"), 1, new { offset = 0, data_length = h * w * 2 });

                // Pixels are sent straight from the memory-mapped file named in the request, so
                // that file must hold at least h*w*2 bytes.
                var dataPointer = MMFHelper.GetPointer(drawRequest.MMFName);
                try
                {
                    // 176 is 0xB0, the same vendor request ClearScreen uses. The setup frame
                    // announces the byte count before the bulk send on endpoint 1.
                    CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 64, 176, 0, 0, setupData, (ushort)setupData.Length, 2000));
                    CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 1, (nint)dataPointer, h*w*2, out var transferred, 5000));
                }
                finally
                {
                    Thread.CurrentThread.Priority = originalPriority;
                }

                return true;
            }
            catch
            {
                // On failure the port mutex is released before the exception is rethrown, so the
                // port can be claimed again by a later connect.
                MutexHelper.ReleaseMutex();

                throw;
            }
        }

        /// <summary>
        ///  设置亮度
        /// </summary>
        public bool SetBrightness(int brightness)
        {
            // Only a changed value is forwarded. oldbrightness starts at -1, so the first call
            // always goes through.
            if (oldbrightness != brightness)
            {
                SyvatiaInterface.SetBacklight(OpenedDisplay, brightness);
                oldbrightness = brightness;
            }

            return true;
        }
        private int oldbrightness = -1;
    }
}
