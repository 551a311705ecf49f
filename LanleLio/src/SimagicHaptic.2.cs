/*
 * Finds one of six HID device models by vendor id, product id, product name, firmware version and
 * serial number, then drives it through one open HidStream. The constructor opens the stream and
 * starts two background jobs. One is a task that, while a process named "sdb" is running, posts a
 * JSON-RPC request to a local endpoint every four seconds. The other is a thread that reads input
 * reports into AxisStates. Motors sends a feature report only for motors whose state changed since
 * the last call. Dispose stops the notifier, which then posts the same request with false, and
 * also zeroes the motors and closes the stream.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using HidSharp.Reports;
using SimHub.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TaltaZa;
using TaltaZa.Extensions;

namespace LanleLio
{
    public class SimagicHaptic : DriverBase, IDisposable, IUSBDriver, IDriver, IAxisStatesDevice
    {

        /// <summary>
        /// Set by Dispose; NotifySDB checks it before each post and each delay, so the loop ends
        /// within one cycle.
        /// </summary>
        private bool exit = false;
        private HidStream stream;
        private Task notifyTask;

        /// <summary>
        /// Loops until exit, posting set_external_control with true while the process is found, and
        /// logging rather than propagating errors of a single post. When Dispose cancels
        /// cancelSource, Task.Delay throws, the empty outer catch swallows it, and the finally
        /// block posts the same request with false once, so control is handed back on shutdown.
        /// </summary>
        async Task NotifySDB(DeviceModel model)
        {
            try
            {
                while (!exit)
                {
                    if (!exit)
                    {
                        try
                        {
                            var sdbprocess = FastProcessHelper.GetProcessByName("sdb");

                            // The process is looked up on every round, so one started later is
                            // picked up within one delay.
                            if (sdbprocess.HasValue)
                            {
                                string json = GetJson(model, true);

                                _client.UploadString("http://127.0.0.1:56789/jsonrpc", "POST", json);
                            }
                        }
                        catch (Exception e1)
                        {
                            Current.Debug(e1.ToString());
                        }
                    }

                    if (!exit)
                    {
                        // The token lets Dispose end the wait at once instead of blocking for up
                        // to 4 seconds.
                        await Task.Delay(4000, cancelSource.Token);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {

                try
                {
                    var sdbprocess = FastProcessHelper.GetProcessByName("sdb");

                    if (sdbprocess.HasValue)
                    {
                        string json = GetJson(model, false);

                        _client.UploadString(new System.Uri("http://127.0.0.1:56789/jsonrpc"), "POST", json);
                    }
                }
                catch (Exception e2)
                {
                    Current.Debug(e2.ToString());
                }

            }
        }

        /// <summary>
        /// Builds the request body by concatenation; for p500 with true the params become {
        /// "items": { "P500": true} }. bool.ToString gives "True", so ToLower is needed to produce
        /// a JSON literal.
        /// </summary>
        private static string GetJson(DeviceModel model, bool controlstate)
        {
            string devicename = null;

            switch (model)
            {
                case DeviceModel.p1000: devicename = "P1000"; break;
                case DeviceModel.p2000: devicename = "P2000 Haptic"; break;
                case DeviceModel.p500: devicename = "P500"; break;
                case DeviceModel.p700: devicename = "P700"; break;
                case DeviceModel.TBRS: devicename = "TB-RS"; break;
                case DeviceModel.TBNEO: devicename = "TB-NEO"; break;
            }

            return "{\"id\": 1,\"jsonrpc\": \"2.0\",\"method\": \"set_external_control\",\"params\": { \"items\": { \"" + devicename + "\": " + controlstate.ToString().ToLower() + "} }}";
        }

        /// <summary>
        /// Shared by the notify task for both the periodic post and the final post.
        /// </summary>
        WebClient _client = new WebClient();

        /// <summary>
        /// Cancelled only by Dispose.
        /// </summary>
        CancellationTokenSource cancelSource = new CancellationTokenSource();

        /// <summary>
        /// One slot per axis; three covers the largest motor count, since PollData fills as many
        /// axes as GetMotorsCount returns.
        /// </summary>
        public double[] AxisStates { get; } = new double[3];

        /// <summary>
        /// Last states sent; SetMotor compares against it so unchanged motors are skipped unless
        /// forced.
        /// </summary>
        MotorStates oldstate = new MotorStates();

        /// <summary>
        /// IsConnected must be true before the poll thread starts, because PollData loops only
        /// while it is true and would otherwise return at once.
        /// </summary>
        private SimagicHaptic(HidDevice device, DeviceModel model)
        {
            this.Model = model;
            this.stream = device.Open();

            notifyTask = Task.Run(async () => await NotifySDB(model));

            this.IsConnected = true;


            this.PollThread = new System.Threading.Thread(PollData);
            this.PollThread.Start();
        }

        public System.Threading.Thread PollThread { get; }

        DeviceModel Model { get; }

        /// <summary>
        /// Opens a separate short-lived stream and reads feature report 241, sized from the
        /// device's report descriptor, returning three version bytes.
        /// </summary>
        static byte[] GetVersion(HidDevice device)
        {
            using (var stream = device.Open())
            {
                byte[] featureBuffer = new byte[device.GetReportDescriptor().GetReport(ReportType.Feature, 241).Length];
                featureBuffer[0] = 241;  // Always set first byte to keep consistency.
                stream.GetFeature(featureBuffer);

                // The three bytes after the report id are reversed, so the most significant version
                // part comes first, as IsVersionAboveOrEqual expects.
                return featureBuffer.Skip(1).Take(3).Reverse().ToArray();

            }
        }

        /// <summary>
        /// Returns the first TB-RS device whose serial matches, or null; every found device is
        /// registered in SerialNumbersStore before matching.
        /// </summary>
        public static SimagicHaptic GetTBRS(int pid = 0x0200, string serialNumber = null)
        {
            var devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0xa04).ToList();

            SerialNumbersStore.AddSerialNumbers(devices, "TBRS");

            foreach (var device in devices)
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "TBRS"))
                {
                    return new SimagicHaptic(device, DeviceModel.TBRS);
                }

            }

            return null;

        }

        /// <summary>
        /// Same lookup as GetTBRS, for the TB-NEO product id and store key.
        /// </summary>
        public static SimagicHaptic GetTBNeo(int pid = 0x0200, string serialNumber = null)
        {
            var devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0xa07).ToList();

            SerialNumbersStore.AddSerialNumbers(devices, "TBNEO");

            foreach (var device in devices)
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "TBNEO"))
                {
                    return new SimagicHaptic(device, DeviceModel.TBNEO);
                }
            }

            return null;

        }

        /// <summary>
        /// Tries models in a fixed order, P1000, P2000, P700, P500, and returns the first device
        /// that passes its checks. With several devices connected and no serial given, the earliest
        /// model wins; null is returned if none match.
        /// </summary>
        public static SimagicHaptic GetDevice(int pid = 0x0200, string serialNumber = null)
        {
            AddSerialNumbers();

            //P1000
            var p1000devices = DeviceList.Local.GetHidDevices(vendorID: 0x483, productID: 0x523).ToList();

            foreach (var device in p1000devices)
            {
                if (device?.GetProductName() == "P1000")
                {
                    // Firmware below 1.2.4 is logged and skipped; the serial check is reached only
                    // for firmware that is new enough.
                    if (IsVersionAboveOrEqual(GetVersion(device), 1, 2, 4))
                    {
                        if (!SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "P1000"))
                            continue;

                        return new SimagicHaptic(device, DeviceModel.p1000);
                    }
                    else
                    {
                        Current.Info("Could not connect to P1000 (firmware too old, minimum required : 1.2.4)");
                    }
                }
            }

            //P2000
            var p2000devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0x0902).ToList();

            foreach (var device in p2000devices)
            {
                if (device?.GetProductName() == "P2000 Haptic")
                {
                    if (!SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "P2000"))
                        continue;

                    return new SimagicHaptic(device, DeviceModel.p2000);
                }
            }

            //P700
            var p700devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0x0905).ToList();

            foreach (var device in p700devices)
            {
                if (!SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "P700"))
                    continue;

                return new SimagicHaptic(device, DeviceModel.p700);
            }

            //P500
            var p500devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0x903).ToList();

            foreach (var device in p500devices)
            {
                if (!SerialNumbersStore.IsMatchingSerialNumber(serialNumber, device, "P500"))
                    continue;

                return new SimagicHaptic(device, DeviceModel.p500);
            }

            return null;
        }

        /// <summary>
        /// Registers serials with SerialNumbersStore before matching, applying the same product
        /// name and firmware checks as GetDevice for P1000 and P2000.
        /// </summary>
        private static void AddSerialNumbers()
        {
            var p1000devices = DeviceList.Local.GetHidDevices(vendorID: 0x483, productID: 0x523).ToList();

            foreach (var device in p1000devices)
            {
                if (device?.GetProductName() == "P1000" && IsVersionAboveOrEqual(GetVersion(device), 1, 2, 4))
                {
                    SerialNumbersStore.AddSerialNumber(device, "P1000");
                }
            }

            var p2000devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0x0902).ToList();

            foreach (var device in p2000devices)
            {
                if (device?.GetProductName() == "P2000 Haptic")
                {
                    SerialNumbersStore.AddSerialNumber(device, "P2000");
                }
            }

            var p500devices = DeviceList.Local.GetHidDevices(vendorID: 0x36d0, productID: 0x903).ToList();

            foreach (var device in p500devices)
            {
                SerialNumbersStore.AddSerialNumber(device, "P500");
            }

        }

        /// <summary>
        /// Packs each version as a 24-bit number with the major part in the high byte. Bytes 1,2,4
        /// give 0x010204, equal to the minimum, so the result is true; 1,1,9 gives 0x010109, which
        /// is below it, so false.
        /// </summary>
        private static bool IsVersionAboveOrEqual(byte[] version, int v1, int v2, int v3)
        {
            var intVersion = (version[0] << 16) + (version[1] << 8) + version[2];
            var otherVersion = (v1 << 16) + (v2 << 8) + v3;

            return intVersion >= otherVersion;

        }

        public void Clear()
        {
            // Forced so every motor gets a zero report even if the last states sent were already
            // zero.
            this.Motors(new MotorStates(), force: true);
        }

        /// <summary>
        /// Order matters: exit and cancel end the notify loop, and the bounded wait gives its final
        /// false post up to 500 ms. Motors are then zeroed while the stream is still open, and only
        /// after that is the stream closed.
        /// </summary>
        public void Dispose()
        {
            exit = true;

            cancelSource.Cancel();

            this.notifyTask.Wait(500);


            this.Motors(new MotorStates(), force: true);

            this.stream?.Dispose();
        }

        /// <summary>
        /// Sends each motor through SetMotor and returns true if any report was written. Any
        /// exception is logged, marks the device disconnected and returns false rather than
        /// throwing. states.States must hold at least as many entries as the motor count.
        /// </summary>
        public bool Motors(MotorStates states, bool force)
        {
            try
            {
                var modified = false;
                var count = GetMotorsCount(this.Model);

                for (int i = 0; i < count; i++)
                {
                    modified |= SetMotor(this.stream, i, states.States[i], this.oldstate.States[i], force);
                }

                // Stored as sent so the next call compares against it.
                this.oldstate = states;

                return modified;
            }
            catch (Exception e)
            {
                Current.Error(e);
                this.IsConnected = false;

                return false;
            }
        }

        /// <summary>
        /// Three motors for the P-series models and one for TB-RS and TB-NEO; an unlisted value
        /// throws.
        /// </summary>
        int GetMotorsCount(DeviceModel model)
        {
            switch (model)
            {
                case DeviceModel.p1000: return 3;
                case DeviceModel.p2000: return 3;
                case DeviceModel.p500: return 3;
                case DeviceModel.p700: return 3;
                case DeviceModel.TBRS: return 1;
                case DeviceModel.TBNEO: return 1;
            }
            throw new InvalidEnumArgumentException(nameof(model), (int)model, typeof(DeviceModel));
        }

        /// <summary>
        /// Reads a little-endian 16-bit value from bytes 2*axis+1 and 2*axis+2, after the report
        /// id, and divides by 4095 so a 12-bit reading maps to 0..1. For example, bytes 0xFF, 0x07
        /// give 2047, about 0.5.
        /// </summary>
        static double ReadAxis(byte[] report, int axis)
        {
            var v = 2 * axis + 1;
            return (report[v] + (report[v + 1] << 8)) / 4095.0f;
        }

        /// <summary>
        /// Builds a 64-byte feature report: report id 0xF1, command 0xEC, motor index, an on flag
        /// set when gain is positive, frequency clamped to 10..50, and gain clamped to 0..1 and
        /// scaled to a percent. Gain 0.456 becomes 45 because the byte cast truncates.
        /// </summary>
        private static bool SetMotor(HidStream s, int motorrid, MotorState state, MotorState oldState, bool force)
        {
            if (force || !oldState.Equals(state))
            {
                int i = 0;
                byte[] reqBytes = new byte[64];
                reqBytes[i++] = 0xF1;
                reqBytes[i++] = 0xEC;
                reqBytes[i++] = (byte)motorrid;
                reqBytes[i++] = (byte)(state.Gain > 0 ? 1 : 0);
                reqBytes[i++] = (byte)(state.Frequency.Clamp(10, 50));
                reqBytes[i++] = (byte)(state.Gain.Clamp(0d, 1d) * 100);

                s.SetFeature(reqBytes);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs until IsConnected is false. A read timeout is retried; any other read error ends the
        /// thread and marks the device disconnected. Only reports with id 0x01 update the axes.
        /// </summary>
        void PollData()
        {
            // The same count decides how many axes are read from each report.
            int nbelt = GetMotorsCount(this.Model);

            try
            {
                byte[] sfr = new byte[21];
                while (this.IsConnected)
                {
                    try
                    {
                        sfr = this.stream.Read();
                    }
                    catch (TimeoutException)
                    {
                        // A timeout just retries, so an idle device does not end polling.
                        continue;
                    }

                    // Reports with any other id are ignored.
                    if (sfr[0] == 0x01)
                    {
                        for (int i = 0; i < nbelt; i++)
                        {
                            this.AxisStates[i] = ReadAxis(sfr, i);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.IsConnected = false;
            }
        }

        private enum DeviceModel
        {
            p1000,
            p2000,
            TBRS,
            p500,
            p700,
            TBNEO
        }
    }
}
