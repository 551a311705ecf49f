/*
 * Drives a family of haptic pedal and rim devices over HID. A static finder opens the device, and
 * the constructor then starts two workers: a task that repeatedly posts a JSON-RPC claim of
 * external control to a local port, and a thread that reads input reports into AxisStates. Motors
 * writes one feature report per motor and keeps the last sent states so that unchanged motors are
 * skipped. Dispose stops the claim loop, which then posts a release, resets the motors and closes
 * the stream. A failed write or read clears IsConnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using HidSharp.Reports;
using static SimHub.Logging;
using TaltaZa;
using TaltaZa.Extensions;

namespace LanleLio
{
    public class SimagicHaptic : DriverBase, IDisposable, IUSBDriver, IDriver, IAxisStatesDevice
    {
        /// <summary>
        /// One WebClient is shared by the claim loop and its release step, and only the notify task
        /// uses it.
        /// </summary>
        private WebClient _client = new WebClient();
        /// <summary>
        /// Set by Dispose; the claim loop checks it before each post and before each wait.
        /// </summary>
        private bool exit = false;

        /// <summary>
        /// Cancelling this token interrupts the 4-second delay, so Dispose does not wait out a full
        /// interval.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();
        
        private HidStream stream;
        
        /// <summary>
        /// Filled by the poll thread. Rims write only index 0 and pedal models write indices 0 to
        /// 2.
        /// </summary>
        public double[] AxisStates { get; } = new double[3];
        
        private Task notifyTask;

        /// <summary>
        /// Posts the claim (true) every 4 seconds until exit. A failed post is logged and the loop
        /// goes on. Cancelling the delay throws, which the outer catch swallows, and the finally
        /// block still posts the release (false).
        /// </summary>
        private async Task NotifySDB(DeviceModel model)
        {
            try
            {
                while (!exit)
                {
                    if (!exit)
                    {
                        //Here we notify simHub that the js must be in control that way the microsoft effects are not sent
                        try
                        {
                            //Device just connected, let's notify simHub.that it must control the device
                            int? port = GetPort();
                            // A null port means no listed process is running, so that round posts
                            // nothing.
                            if (port != null)
                            {
                                var json = GetJson(model, true);
                                _client.UploadString($"http://127.0.0.1:{port.Value}/jsonrpc", "POST", json); 
                            }
                        }
                        catch (Exception e)
                        {
                            Current.Debug(e.ToString());
                        }
                    }

                    if (!exit)
                    {
                        await Task.Delay(4000, cancelSource.Token);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                try
                {
                    int? port = GetPort();
                    //App is going to exit, let's notify simHub that it can take control again
                    if (port != null)
                    {
                        var json = GetJson(model, false);
                        _client.UploadString(new Uri($"http://127.0.0.1:{port.Value}/jsonrpc"), "POST", json);
                    }
                }
                catch (Exception e)
                {
                    Current.Debug(e.ToString());
                }
            }
        }

        /// <summary>
        /// Checks the four process names in order and returns the port of the first one found, or
        /// null if none is running.
        /// </summary>
        private static int? GetPort()
        {
            int? port = null;
            if (FastProcessHelper.GetProcessByName("simpro3") != null)
            {
                port = 4010;
            }
            else if (FastProcessHelper.GetProcessByName("simpro") != null)
            {
                port = 56789;
            }
            else if (FastProcessHelper.GetProcessByName("sdb") != null)
            {
                port = 56789;
            }
            else if (FastProcessHelper.GetProcessByName("simpro4") != null)
            {
                port = 4010;
            }

            return port;
        }

        /// <summary>
        /// Every enum value has a case, so name is never null. For example, p500 with true gives
        /// items {"P500": true}. ToLower turns bool's "True" into JSON's "true".
        /// </summary>
        private static string GetJson(DeviceModel model, bool controlstate)
        {
            string name = null;
            switch (model)
            {
                case DeviceModel.p1000:
                    name = "P1000";
                    break;
                case DeviceModel.p2000:
                    name = "P2000 Haptic";
                    break;
                case DeviceModel.p500:
                    name = "P500";
                    break;
                case DeviceModel.p700:
                    name = "P700";
                    break;
                case DeviceModel.TBRS:
                    name = "TB-RS";
                    break;
                case DeviceModel.TBNEO:
                    name = "TB-NEO";
                    break;
            }

            return "{\"id\": 1,\"jsonrpc\": \"2.0\",\"method\": \"set_external_control\",\"params\": { \"items\": { \"" + name + "\": " +
                   controlstate.ToString().ToLower() + "} }}";
        }

        /// <summary>
        /// Model and stream are set before the workers start because both use them. IsConnected
        /// must be true before PollThread starts, or PollData's loop would exit at once.
        /// </summary>
        private SimagicHaptic(HidDevice device, DeviceModel model)
        {
            Model = model;
            stream = device.Open();
            notifyTask = Task.Run(async () => await NotifySDB(model));
            IsConnected=true;
            PollThread = new Thread(PollData);
            PollThread.Start();
        }

        public Thread PollThread { get; }

        private DeviceModel Model { get;}

        private enum DeviceModel
        {
            p1000, p2000, TBRS, p500, p700, TBNEO
        }

        /// <summary>
        /// Reads feature report 0xF1, so the report ID must be in the first byte before GetFeature.
        /// Returns the three bytes after the report ID reversed, so version[0] is buffer[3].
        /// </summary>
        private static byte[] GetVersion(HidDevice device)
        {
            // Opens a separate, short-lived stream that is disposed after the single feature read.
            using (var s = device.Open())
            {
                var bufferSize = device.GetReportDescriptor().GetReport(ReportType.Feature, 0XF1).Length;
                var buffer = new byte[bufferSize];
                buffer[0] = 0XF1;
                s.GetFeature(buffer);
                return buffer.Skip(1).Take(3).Reverse().ToArray();
            }

            
            
        }

        /// <summary>
        /// Registers the serial of every attached device under the "TBRS" label before matching,
        /// then returns the first match or null.
        /// </summary>
        public static SimagicHaptic GetTBRS(int pid = 0x200, String serialNumber=null)
        {
            List<HidDevice> deviceList = DeviceList.Local.GetHidDevices(0x3670, 0x0A04).ToList();
            SerialNumbersStore.AddSerialNumbers(deviceList, "TBRS");
            foreach (var deviceItem in deviceList)
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "TBRS"))
                    return new SimagicHaptic(deviceItem, DeviceModel.TBRS);
            }

            return null;
        }

        public static SimagicHaptic GetTBNeo(int pid = 0x200, String serialNumber=null)
        {
            List<HidDevice> deviceList = DeviceList.Local.GetHidDevices(0x3670, 0x0A07).ToList();
            SerialNumbersStore.AddSerialNumbers(deviceList, "TBNEO");
            foreach (var deviceItem in deviceList)
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "TBNEO"))
                    return new SimagicHaptic(deviceItem, DeviceModel.TBNEO);
            }

            return null;
        }
        
        /// <summary>
        /// Searches model groups in a fixed order (p1000, p2000, p700, p500), and the first serial
        /// match wins. A p1000 must also report firmware at least 1.2.4.
        /// </summary>
        public static SimagicHaptic GetDevice(int pid = 0x200, String serialNumber=null)
        {
            AddSerialNumbers();
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x483, 0x523).ToList())
            {
                if (deviceItem?.GetProductName() == "P1000")
                {
                    if (IsVersionAboveOrEqual(GetVersion(deviceItem), 1,2,4))
                    {
                        // A serial mismatch skips the device without logging; only the firmware
                        // check logs.
                        if (!SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "P1000"))
                            continue;
                        return new SimagicHaptic(deviceItem, DeviceModel.p1000);
                    }

                    Current.Info("Could not connect to P1000 (firmware too old, minimum required : 1.2.4)");
                }
            }
            // p2000 devices must also report the exact product name.
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x3670, 0x0902).ToList())
            {
                if (deviceItem?.GetProductName() == "P2000 Haptic")
                {
                    if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "P2000"))
                        return new SimagicHaptic(deviceItem, DeviceModel.p2000);
                }
            }
            
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x3670, 0x0905).ToList())
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "P700"))
                    return new SimagicHaptic(deviceItem, DeviceModel.p700);
            }
            
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x3670, 0x0903).ToList())
            {
                if (SerialNumbersStore.IsMatchingSerialNumber(serialNumber, deviceItem, "P500"))
                    return new SimagicHaptic(deviceItem, DeviceModel.p500);
            }

            return null;
        }

        /// <summary>
        /// Registers serials under the labels P1000, P2000 and P500, applying the same name and
        /// firmware checks that GetDevice uses.
        /// </summary>
        private static void AddSerialNumbers()
        {
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x483, 0x523).ToList())
            {
                if (deviceItem?.GetProductName() == "P1000" && IsVersionAboveOrEqual(GetVersion(deviceItem), 1,2,4))
                {
                        SerialNumbersStore.AddSerialNumber(deviceItem, "P1000");
                }
            }
            foreach (HidDevice deviceItem in DeviceList.Local.GetHidDevices(0x3670, 0x0902).ToList())
            {
                if (deviceItem?.GetProductName() == "P2000 Haptic")
                {
                        SerialNumbersStore.AddSerialNumber(deviceItem, "P2000");
                }
            }

            foreach (var hs in DeviceList.Local.GetHidDevices(0x3670, 0x0903).ToList())
            {
                SerialNumbersStore.AddSerialNumber(hs, "P500");

            }
            
        }

        /// <summary>
        /// Packs major, minor and patch into one 24-bit number so that a single comparison orders
        /// them. For example, [1,3,0] gives 0x010300, which is at least 0x010204, so true; [1,2,3]
        /// gives 0x010203, so false.
        /// </summary>
        private static bool IsVersionAboveOrEqual(byte[] version, int v1, int v2, int v3)
        {
            int packed = (version[0] << 16) + (version[1] << 8) + version[2];
            int versionToCompare = (v1 << 16) + (v2 << 8) + v3;
            return packed >= versionToCompare;
        }

        /// <summary>
        /// Passing force writes a report to every motor, even when the new state equals the last
        /// one sent.
        /// </summary>
        public void Clear()
        {
            Motors(new MotorStates(), true);
        }

        /// <summary>
        /// The stream is disposed last because the motor reset just before it still writes through
        /// it.
        /// </summary>
        public void Dispose()
        {
            this.exit = true;
            cancelSource.Cancel();
            notifyTask.Wait(500);
            Motors( new MotorStates(), true);
            stream?.Dispose();
        }

        /// <summary>
        /// The non-short-circuit |= makes sure SetMotor runs for every motor. oldstate is replaced
        /// only after all motors succeed, so a throw leaves it as it was.
        /// </summary>
        public bool Motors(MotorStates states, bool force)
        {
            try
            {
                bool sentSomething = false;
                var count = GetMotorsCount(Model);
                for (int i = 0; i < count; i++)
                {
                    sentSomething |= SetMotor(stream, i, states.States[i], oldstate.States[i], force);
                }
                oldstate = states;
                return sentSomething;
            }
            catch (Exception ex)
            {
                Current.Error(ex);
                IsConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Also bounds how many entries of MotorStates.States and AxisStates are used.
        /// </summary>
        private int GetMotorsCount(DeviceModel model)
        {
            switch (model)
            {
                case DeviceModel.p1000:
                    return 3;
                case DeviceModel.p2000:
                    return 3;
                case DeviceModel.p500:
                    return 3;
                case DeviceModel.p700:
                    return 3;
                case DeviceModel.TBRS:
                    return 1;
                case DeviceModel.TBNEO:
                    return 1;
                default:
                    throw new InvalidEnumArgumentException(nameof(model), (int)model, typeof(DeviceModel));
            }
        }

        /// <summary>
        /// Reads a little-endian 16-bit value after the report ID. Axis 1 reads bytes 3 and 4, and
        /// a raw 4095 maps to 1.0.
        /// </summary>
        private static double ReadAxis(byte[] report, int axis)
        {
            int offset = 2 * axis + 1;
            return (report[offset] + (report[offset + 1] << 8)) / 4095.0f;
        }
        
        private MotorStates oldstate = new MotorStates();

        /// <summary>
        /// The 64-byte feature report is laid out as: report ID, command byte, motor index, enable
        /// flag, frequency after Clamp(10, 50), and gain scaled to 0 to 100. The remaining bytes
        /// stay zero. For example, gain 0.5 and frequency 30 on motor 2 gives F1 EC 02 01 1E 32.
        /// </summary>
        private static bool SetMotor(HidStream s, int motorrid, MotorState state, MotorState oldState, bool force)
        {
            if (force || !oldState.Equals(state))
            {
                int j = 0;
                var bytes = new byte[64];
                bytes[j++] = 0xF1;
                bytes[j++] = 0xEC;
                bytes[j++] = (byte) motorrid;
                bytes[j++] = (byte) (state.Gain > 0 ? 1 : 0);
                bytes[j++] = (byte) state.Frequency.Clamp(10, 50);
                bytes[j++] = (byte) (state.Gain.Clamp(0d, 1d) * 100);
                s.SetFeature(bytes);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only input reports with ID 1 are parsed, one axis per motor, so rims fill only
        /// AxisStates[0]. A read timeout is retried; any other read error ends the thread and marks
        /// the device disconnected.
        /// </summary>
        private void PollData()
        {
            // A count above 3 would overrun AxisStates.
            var motorcount = GetMotorsCount(Model);
            try
            {
                byte[] bytes = new byte[21];
                // The loop also ends when Motors clears IsConnected after a failed write.
                while (IsConnected)
                {
                    try
                    {
                        bytes = stream.Read();
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }
                    if (bytes[0] == 1)
                    {
                        for (int i = 0; i < motorcount; i++)
                        {
                            AxisStates[i] = ReadAxis(bytes, i);
                        }
                    }
                }
            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }
    }
}
