/*
 * Works like BluetoothLightDeviceProxy, with a worker thread woken by an AutoResetEvent, but uses
 * another characteristic and message layout. Each wake writes one seven-byte colour message with
 * red, green and blue at indexes 3 to 5. Dispose first makes ExitColor the target and pauses
 * briefly so the worker can write it, then stops the loop. The worker finishes with TurnOff.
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
    public class BluetoothLightDeviceProxy_2 : BluetoothDeviceProxyBase, IBluetoothLightDeviceProxy
    {
        bool Disposed = false;
        AutoResetEvent resetEvent = new AutoResetEvent(false);

        public BluetoothLightDeviceProxy_2(ulong address, Color exitColor) : base(address, exitColor)
        {
            WorkerThread = new Thread(Worker);
            WorkerThread.Start();
        }

        private Color TargetColor { get; set; } = Colors.Black;
        private bool UseWhite { get; set; } = false;
        public void SetMode(bool useWhite)
        {
            // A change only wakes the worker, which then resends the current colour in the same
            // layout.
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
            TurnOn();           // We cannot wait for it to become online, we need to do it now!
            while (!Disposed)
            {
                if (!WasOn)
                    WasOn = TurnOn();
                Thread.Sleep(10);
                // Woken by SendColor, SetMode or Dispose; each wake writes TargetColor once.
                resetEvent.WaitOne();
                {
                    // Red, green and blue go into indexes 3 to 5; the other bytes are fixed.
                    byte[] message = new byte[] { 0xA0, 0x69, 0x00, 0x00, 0x00, 0x00, 0xFF };
                    message[3] = TargetColor.R;
                    message[4] = TargetColor.G;
                    message[5] = TargetColor.B;
                    Write(message);
                }
            }
            // The light is turned off when the loop ends, whatever ExitColor is.
            TurnOff();
        }

        public void SendColor(Color color)
        {
            TargetColor = color;
            resetEvent.Set();
        }

        public bool TurnOn()
        {
            byte[] message = new byte[] { 0xA0, 0x62, 0x01, 0x01 };
            return Write(message);
        }

        public void TurnOff()
        {
            byte[] message = new byte[] { 0xA0, 0x62, 0x01, 0x00 };
            Write(message);
        }

        private bool Write(byte[] data)
        {
            // As in the other proxy, the lookup runs on every write and a failure releases the
            // device so it can reconnect.
            ServiceCharacteristicTuple p = GetCharacteristic("0000ffe0-0000-1000-8000-00805f9b34fb", "0000ffe1-0000-1000-8000-00805f9b34fb");
            if (p != null)
            {
                try
                {
                    var writer = new DataWriter();
                    writer.WriteBytes(data);
                    var writeResult = p.Characteristic.WriteValueAsync(writer.DetachBuffer()).GetAwaiter().GetResult();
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
            // Clearing WasOn makes the worker resend TurnOn after a reconnect.
            WasOn = false;
            base.ResetDevice();
        }

        override public void Dispose()
        {
            // ExitColor becomes the target, so any wake still to come writes it. The 50 ms sleep
            // gives the worker time to send it before Disposed ends the loop.
            SendColor(ExitColor);
            resetEvent.Set();       // KLUDGE: Twice to make sure it gets through!
            SendColor(ExitColor);
            resetEvent.Set();
            Thread.Sleep(50);       // Wait for it to be written.
            Disposed = true;
            resetEvent.Set();
            // Join runs before base.Dispose so the worker's last colour write and TurnOff still
            // reach the device.
            WorkerThread.Join();
            base.Dispose();
            ResetDevice();
        }
    }
}
