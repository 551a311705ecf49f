/*
 * Drives a 20-button panel over HID through three background threads that share the colour arrays
 * under writeLock. Callers change CurrentColors through SetColor or AddEffect and signal
 * writeEvent. The writer thread then works out each button's effective colour, compares it with
 * LastColors and sends one control packet per changed button. The status thread, started by Start,
 * tries to reconnect about every second or when signalled, and raises DeviceDisconnected when the
 * device drops. Each connection starts a reader thread that turns changed bits in the input report
 * into ButtonStateChanged events with logical button indices, and Dispose stops the threads,
 * restores firmware settings and closes the device.
 */
using HidLibraryPSP;
using ProSwitchPanelSDK.ButtonEffects;
using ProSwitchPanelSDK.Conversions;
using ProSwitchPanelSDK.Events;
using ProSwitchPanelSDK.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ProSwitchPanelSDK
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Unicode)]
    public class ProSwitchPanelManager : IDisposable, IProSwitchPanelManager
    {
        public event EventHandler<ButtonStateEventArgs> ButtonStateChanged;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;

        /// <summary>
        /// Replaced on each ConnectDevice; the old reader is aborted before a new device is
        /// searched for.
        /// </summary>
        private Thread readingThread = null;
        private readonly Thread writingThread = null;
        private IHidFastReadDevice device = null;

        private bool Disposed = false;
        /// <summary>
        /// Requested state per native LED index (colour, brightness and effects), guarded by
        /// writeLock.
        /// </summary>
        private readonly ColorDefinition[] CurrentColors = new ColorDefinition[20];
        /// <summary>
        /// What was last sent, per native index. Entries are only created in ConnectDevice, so
        /// WriteData must not run before a connection; the IsConnected checks on its callers keep
        /// that order.
        /// </summary>
        private readonly ColorState[] LastColors = new ColorState[20];
        /// <summary>
        /// Data of the previous input report. It is null until the first report arrives, so every
        /// button counts as released before it.
        /// </summary>
        private byte[] oldButtonState;
        private Thread statusThread = null;
        /// <summary>
        /// Wakes the status thread early; Start and Dispose signal it.
        /// </summary>
        private readonly AutoResetEvent StatusResetEvent = new AutoResetEvent(false);
        public string RequestedDeviceSerialNumber { get; private set; }
        public string ConnectedDeviceSerialNumber { get; private set; } = null;
        public bool IsConnected { get; private set; } = false;
        /// <summary>
        /// Auto-reset, so several changes made before the writer wakes are all handled by one
        /// WriteData pass.
        /// </summary>
        private readonly AutoResetEvent writeEvent = new AutoResetEvent(false);
        private readonly object writeLock = new object();
        public ProSwitchPanelManager()
        {


            // Create default ColorDefinition Objects
            for (int i = 0; i < 20; i++)
            {
                CurrentColors[i] = new ColorDefinition();
            }

            // Start WritingThread
            writingThread = new Thread(WriteColorData);
            writingThread.Name = "PSPManager.writingThread";
            writingThread.Start();
        }
        public ProSwitchPanelManager(string requestedDeviceSerialNumber) : this()
        {
            RequestedDeviceSerialNumber = requestedDeviceSerialNumber;
        }

        public DeviceSettings OriginalFirmwareSettings { get; private set; }

        public void AddEffect(int x, int y, IButtonEffect effect)
        {
            // Grid position to logical index with four columns per row: x=1, y=2 gives 9.
            AddEffect(x + y * 4, effect);
        }
        public void AddEffect(int buttonNumber, IButtonEffect effect)
        {
            lock (writeLock)
            {
                // CurrentColors is indexed natively, so the logical number is mapped first.
                buttonNumber = IndexHelper.MapLogicLedIndexToNative(buttonNumber);

                CurrentColors[buttonNumber].AddEffect(effect);
                writeEvent.Set();
            }
        }

        public static List<string> GetSerialNumbers()
        {
            List<string> serialNumbers = new List<string>();
            HidFastReadEnumerator enumerator = new HidFastReadEnumerator();
            // Devices from both enumerations are combined; serials that come back null are dropped
            // below.
            foreach (IHidDevice device in enumerator.Enumerate(22368, 3190).Concat(enumerator.Enumerate(22368, 3222)))
            {
                string serialNumber = HIDHelper.GetSerialNumberAsString(device, true);
                serialNumbers.Add(serialNumber);
            }
            return serialNumbers.Where(i => i != null).ToList();
        }
        public void ConnectDevice()
        {

            try
            {
                // Any reader left from a previous connection is stopped before a new device is
                // opened.
                readingThread?.Abort();
                readingThread = null;
                HidFastReadEnumerator enumerator = new HidFastReadEnumerator();
                foreach (IHidFastReadDevice device in enumerator.Enumerate(22368, 3190).Concat(enumerator.Enumerate(22368, 3222)).OfType<IHidFastReadDevice>())
                {
                    // With no requested serial, the first device found is taken.
                    if (!string.IsNullOrEmpty(RequestedDeviceSerialNumber))
                        if (HIDHelper.GetSerialNumberAsString(device, true) != RequestedDeviceSerialNumber)
                            continue;
                    lock (writeLock)
                    {
                        device.OpenDevice();
                        ConnectedDeviceSerialNumber = HIDHelper.GetSerialNumberAsString(device, false);
                        this.device = device;

                        Thread.CurrentThread.Priority = ThreadPriority.Highest;
                        // LastColors is reset so that the forced write below sends all 20 buttons
                        // and the panel matches CurrentColors.
                        for (int i = 0; i < 20; i++)
                        {
                            LastColors[i] = new ColorState { Color = Color.Black, Brightness = 20 };
                        }
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;

                        WriteData(force: true);
                        IsConnected = true;
                    }
                    // The reader starts only after the initial write and after IsConnected is set.
                    readingThread = new Thread(ReadIncomingData);
                    readingThread.Name = "PSPManager.readingThread";
                    readingThread.Start();
                    DeviceConnected?.Invoke(this, new EventArgs());
                    return;
                }
            }
            catch (Exception)
            {
                // Any failure while enumerating, opening or writing leaves the manager
                // disconnected, and the status thread tries again on its next pass. If no device
                // matches, the method returns without changing IsConnected.
                IsConnected = false;
                return;
            }
        }



        public void Dispose()
        {
            // Order matters here. The flag and the signals end the status and writer loops, the
            // reader is aborted, and firmware settings are restored while the device is still
            // open, before it is closed.
            Disposed = true;
            StatusResetEvent.Set();            
            statusThread?.Join();
            readingThread?.Abort();
            writeEvent.Set();
            writingThread.Join();
            RestoreFirmwareSettings();
            device?.CloseDevice();
            device?.Dispose();

        }


        public void RestoreFirmwareSettings()
        {
            // SendControlPacket adds the checksum: 0xFF+0xAB+0x52 = 508, whose low byte 0xFC goes
            // into byte 11.
            SendControlPacket(0xFF, 0xAB, 0x52, 0, 0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Has the panel show the colours kept in its firmware again. LastColors stays as it was, so
        /// only buttons whose colour changes afterwards are sent over them.
        /// </summary>
        public void ApplyFirmwareSettingsColors()
        {
            RestoreFirmwareSettings();
        }

        public void SetColor(int x, int y, Color color, uint brightness)
        {
            SetColor(x + y * 4, color, brightness);
        }
        public void SetColor(int buttonNumber, Color color, uint brightness)
        {
            lock (writeLock)
            {
                buttonNumber = IndexHelper.MapLogicLedIndexToNative(buttonNumber);

                CurrentColors[buttonNumber].Color = color;
                CurrentColors[buttonNumber].Brightness = brightness;

                writeEvent.Set();
            }
        }
        public Color GetColor(int x, int y)
        {
            return GetColor(x + y * 4);
        }
        public uint GetBrightness(int x, int y)
        {
            return GetBrightness(x + y * 4);
        }
        public Color GetColor(int buttonNumber)
        {
            lock (writeLock)
            {
                buttonNumber = IndexHelper.MapLogicLedIndexToNative(buttonNumber);

                Color c = CurrentColors[buttonNumber].Color;

                return c;
            }
        }
        public uint GetBrightness(int buttonNumber)
        {
            lock (writeLock)
            {
                buttonNumber = IndexHelper.MapLogicLedIndexToNative(buttonNumber);

                uint b = CurrentColors[buttonNumber].Brightness;

                return b;
            }
        }

        public void Start()
        {
            // Later calls only wake the status thread for an immediate connection check.
            StatusResetEvent.Set();
            if (statusThread == null)
            {
                // The first call connects synchronously, so a matching device is already connected
                // when Start returns.
                ConnectDevice();
                statusThread = new Thread(StatusThreadMethod);
                statusThread.Name = "PSPManager.writingThread";
                statusThread.Start();

            }
        }

        internal static void SetCheckSum(byte[] data)
        {
            int checkSum = 0;
            // Sums bytes 0 to 10 and stores the low byte in byte 11, so the array needs at least
            // 12 bytes.
            for (int i = 0; i < 11; i++)
            {
                checkSum += data[i];
            }
            data[11] = (byte)(checkSum & 0xFF);
        }

        internal static bool GetButtonStateFromReportData(int idx, byte[] reportdata)
        {
            if (reportdata == null)
                return false;
            // Button bits begin at byte 2, eight per byte, lowest bit first: index 13 reads byte
            // 3, bit 5.
            int cell = 2 + idx / 8;
            int bitPosition = idx % 8;

            return (reportdata[cell] & (1 << bitPosition)) > 0;

        }
        private void ReadIncomingData()
        {
            try
            {
                while (!Disposed)
                {
                    // Read once into a local, so the null check and the read use the same device.
                    var device = this.device;
                    if (device != null)
                    {

                        var report = device.FastReadReport();
                        // The loop ends when the device is gone; ConnectDevice later starts a new
                        // reader.
                        if (report.ReadStatus == HidDeviceData.ReadStatus.NotConnected)
                            return;
                        // Reports whose first byte is 0xAA are not treated as button state.
                        if (report.Data[0] != 0xAA)
                        {
                            ReadButtonState(report);
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
        }

        internal void ReadButtonState(HidReport r)
        {

            // Events are only computed when the report differs from the previous one.
            if (oldButtonState == null || !oldButtonState.SequenceEqual(r.Data))
            {

                for (int nativeButtonIndex = 0; nativeButtonIndex < 20; nativeButtonIndex++)
                {
                    bool newState = GetButtonStateFromReportData(nativeButtonIndex, r.Data);
                    bool oldState = GetButtonStateFromReportData(nativeButtonIndex, oldButtonState);
                    if (newState && !oldState)
                    {
                        // A bit that goes from clear to set raises a press, with the native index
                        // mapped back to the logical one.
                        ButtonStateChanged?.Invoke(this, new ButtonStateEventArgs(IndexHelper.MapNativeButtonIndexToLogic(nativeButtonIndex), true));

                    }
                    else if (!newState & oldState)
                    {
                        ButtonStateChanged?.Invoke(this, new ButtonStateEventArgs(IndexHelper.MapNativeButtonIndexToLogic(nativeButtonIndex), false));

                    }
                }
            }
            oldButtonState = r.Data;
        }

        private void SendColor(int groupNo, bool display, Color color, bool savetoEEprom, uint brightness = 31)
        {
            lock (writeLock)
            {
                // Clamped to 0–31 and sent as 0xE0 plus the level: 10 gives 0xEA, while 40 becomes
                // 31 and gives 0xFF.
                brightness = (byte)Math.Min(brightness, 31);
                byte[] data = new byte[] { 0xFF, 0xAB, 0x43, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                data[3] = (byte)groupNo;
                data[4] = (byte)(display ? 1 : 0);
                data[5] = (byte)(brightness + 0xE0);
                // Colour bytes are sent in blue, green, red order.
                data[6] = color.B;
                data[7] = color.G;
                data[8] = color.R;
                data[10] = (byte)(savetoEEprom ? 1 : 0);

                SendControlPacket(data);
            }
        }

        private void SendControlPacket(params byte[] data)
        {
            var device = this.device;
            if (device != null)
            {


                // The data is copied and padded with zeros to 12 bytes, so the checksum lands in
                // the last byte and the caller's array stays unchanged.
                var arr = data.ToArray();
                Array.Resize(ref arr, 12);
                SetCheckSum(arr);
                device.WriteReportSync(new HidReport(12) { ReportId = 0, Data = arr });
            }
        }

        public void WithLedTransaction(Action a)
        {
            // When not connected, the action is not run at all.
            if (IsConnected)
            {
                lock (writeLock)
                {
                    // The action runs under writeLock, which SetColor and AddEffect take again on
                    // the same thread. Its changes therefore go out together in one WriteData
                    // pass, and the writer thread cannot send only part of them.
                    a();
                    WriteData();
                }
            }
        }
        private void StatusThreadMethod()
        {
            while (!Disposed)
            {
                // Waits up to one second, or less when Start or Dispose signals.
                StatusResetEvent.WaitOne(1000);
                if (Disposed)
                {
                    break;
                }
                if (device == null || !IsConnected)
                {
                    ConnectDevice();
                }
                else
                {
                    // After a drop IsConnected is false, so the next pass calls ConnectDevice.
                    if (!device.IsConnected)
                    {
                        IsConnected = false;
                        DeviceDisconnected?.Invoke(this, new EventArgs());
                    }
                }
            }
        }
        private void WriteColorData()
        {
            bool timeTrigger = false;
            while (!Disposed)
            {
                // With no running effects, the writer sleeps until a change is signalled; with
                // effects, it wakes every 5 ms to redraw them.
                if (!timeTrigger)
                {
                    writeEvent.WaitOne();
                }
                else
                {
                    writeEvent.WaitOne(5);
                }
                if (!Disposed && IsConnected)
                {
                    lock (writeLock)
                    {
                        timeTrigger = WriteData();
                    }
                }
            }
        }

        private bool WriteData(bool force = false)
        {
            bool timeTrigger = false;
            List<BufferedColorData> changedColors = new List<BufferedColorData>();
            for (int logicLedIndex = 0; logicLedIndex < 20; logicLedIndex++)
            {
                int nativeLedIndex = IndexHelper.MapLogicLedIndexToNative(logicLedIndex);
                ColorDefinition colorDef = CurrentColors[nativeLedIndex];
                int x = IndexHelper.GetX(logicLedIndex);
                int y = IndexHelper.GetY(logicLedIndex);
                // Effects get the button's grid position, computed from the logical index.
                ColorState effectiveColor = colorDef.GetColorState(x, y);

                // Any button with effects keeps the writer polling.
                timeTrigger |= CurrentColors[nativeLedIndex].Effects.Any();
                // force resends every button, whatever LastColors holds.
                if (LastColors[nativeLedIndex] != effectiveColor || force)
                {
                    changedColors.Add(new BufferedColorData()
                    {
                        nativeIndex = nativeLedIndex,
                        Color = effectiveColor.Color,
                        Brightness = effectiveColor.Brightness

                    });
                    // Updated in place as soon as the colour is queued, not after it is sent.
                    LastColors[nativeLedIndex].CopyFrom(effectiveColor);
                }
            }

            for (int i = 0; i < changedColors.Count; i++)
            {
                // The group number is the native index plus one. Only the last packet of a batch
                // has the display flag set.
                SendColor(changedColors[i].nativeIndex + 1, i == changedColors.Count - 1, changedColors[i].Color, false, changedColors[i].Brightness);
            }

            return timeTrigger;
        }
    }
}
