/*
 * Drives a colour light through one GATT characteristic from a background thread. SendColor and
 * SetMode only store the wanted state and signal an AutoResetEvent. The worker thread wakes,
 * retries TurnOn while WasOn is false, then writes one seven-byte message: red, green and blue in
 * colour mode, or a single white level in white mode. Any failed write releases the device through
 * ResetDevice, which also clears WasOn, so the next wake turns the light on again. After Dispose
 * ends the loop, the worker writes ExitColor and also turns the light off when ExitColor is black.
 */
using System.Linq;
using System.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace SimHub.Bluetooth
{
    public class BluetoothLightDeviceProxy : BluetoothDeviceProxyBase, IBluetoothLightDeviceProxy
    {
        bool Disposed = false;
        /// <summary>
        /// Being auto-reset, several Set calls made before the worker waits add up to one wake, so
        /// only the latest TargetColor and UseWhite are written.
        /// </summary>
        AutoResetEvent resetEvent = new AutoResetEvent(false);

        public BluetoothLightDeviceProxy(ulong address, Color exitColor) : base(address, exitColor)
        {
            WorkerThread = new Thread(Worker);
            WorkerThread.Start();
        }

        private Color TargetColor { get; set; } = Colors.Black;
        private bool UseWhite { get; set; } = false;
        public void SetMode(bool useWhite)
        {
            // Only a real change wakes the worker, so repeating the same mode writes nothing.
            if (UseWhite != useWhite)
            {
                UseWhite = useWhite;
                resetEvent.Set();
            }
        }

        private Thread WorkerThread { get; }
        public bool WasOn { get; private set; } = false;

        void Worker()
        {
            // The result is not stored and WasOn is still false, so the first loop pass sends
            // TurnOn again.
            TurnOn();           // We cannot wait for it to become online, we need to do it now!
            while(!Disposed)
            {
                // WasOn is false at start and after every ResetDevice, so after a failure TurnOn
                // is retried on the next wake before the colour is written.
                if (!WasOn)
                    WasOn = TurnOn();
                Thread.Sleep(10);
                // Blocks until SendColor, SetMode or Dispose signals; the signal from Dispose lets
                // the loop see Disposed and leave.
                resetEvent.WaitOne();
                if (!UseWhite)              // NOTE: Turning on both R,G,B and W Simultaniously is not allowed!
                {
                    // Red, green and blue go into indexes 1 to 3, and index 4, the white byte,
                    // stays 0.
                    byte[] message = new byte[] { 0x56, 0x00, 0x00, 0x00, 0x00, 0xf0, 0xaa };
                    message[1] = TargetColor.R;
                    message[2] = TargetColor.G;
                    message[3] = TargetColor.B;
                    Write(message);
                }
                else
                {
                    byte[] message = new byte[] { 0x56, 0x00, 0x00, 0x00, 0x00, 0x0f, 0xaa };
                    // The white level is the mean of the three channels; for example R=255, G=0,
                    // B=0 gives 255/3 = 85. The sum is done in int and is at most 765, so the
                    // result always fits a byte.
                    message[4] = (byte)((TargetColor.R+TargetColor.G+TargetColor.B)/3);
                    Write(message);
                }
            }
            // After the loop, ExitColor is written in the RGB layout whatever UseWhite is.
            byte[] m = new byte[] { 0x56, 0x00, 0x00, 0x00, 0x00, 0xf0, 0xaa };
            m[1] = ExitColor.R;
            m[2] = ExitColor.G;
            m[3] = ExitColor.B;
            Write(m);
            if (ExitColor.R == 0 && ExitColor.G == 0 && ExitColor.B == 0)
                TurnOff();
        }

        public void SendColor(Color color)
        {
            // Only the latest colour is kept; the write happens on the worker thread, not here.
            TargetColor = color;
            resetEvent.Set();
        }

        public bool TurnOn()
        {
            byte[] message = new byte[] { 0xCC, 0x23, 0x33 };
            return Write(message);
        }

        public void TurnOff()
        {
            byte[] message = new byte[] { 0xCC, 0x24, 0x33 };
            Write(message);
        }

        private bool Write(byte[] data)
        {
            // The characteristic is looked up again for every write, and each lookup disposes the
            // services from the previous one; it is null while no device is held.
            ServiceCharacteristicTuple p = GetCharacteristic("0000ffd5-0000-1000-8000-00805f9b34fb", "0000ffd9-0000-1000-8000-00805f9b34fb");
            if (p != null)
            {
                try
                {
                    var writer = new DataWriter();
                    writer.WriteBytes(data);
                    var writeResult = p.Characteristic.WriteValueAsync(writer.DetachBuffer()).GetAwaiter().GetResult();
                    // A non-success status, an exception or a missing characteristic all drop the
                    // device through ResetDevice, so the base class reconnects on a later
                    // advertisement.
                    if (writeResult == GattCommunicationStatus.Success)
                        return true;
                    ResetDevice();
                }
                catch
                {
                    ResetDevice();
                }
            }
            else
                ResetDevice();
            return false;
        }



        protected override void ResetDevice()
        {
            // WasOn is cleared so that TurnOn is sent again once the device is back.
            WasOn = false;
            base.ResetDevice();
        }

        override public void Dispose()
        {
            // The flag is set before the signal so the woken worker leaves its loop. Join runs
            // before base.Dispose so the worker's final ExitColor and TurnOff writes still have a
            // device.
            Disposed = true;
            resetEvent.Set();
            WorkerThread.Join();
            base.Dispose();
            ResetDevice();
        }
    }
}
