/*
 * Drives a second kind of light with the same worker pattern as BluetoothLightDeviceProxy, but
 * with a different service, characteristic and command frames. SendColor stores TargetColor and
 * signals the worker, which writes one RGB frame per wake. A failed write resets the device and
 * clears WasOn, so TurnOn is retried on the next pass.
 */
using System.Threading;
using System.Windows.Media;
using Windows.Storage.Streams;

namespace SimHub.Bluetooth
{
	public class BluetoothLightDeviceProxy_2 : BluetoothDeviceProxyBase, IBluetoothLightDeviceProxy
	{

		private bool Disposed;
		AutoResetEvent resetEvent = new AutoResetEvent(false);
		public BluetoothLightDeviceProxy_2(ulong address) : base(address)
		{
			WorkerThread = new Thread(Worker);
			WorkerThread.Start();
		}

		private void Worker()
		{
			TurnOn();
			while (!Disposed)
			{
				if (!WasOn)
				{
					WasOn = TurnOn();
				}

				Thread.Sleep(10);
				// The wait only ends after a signal from SendColor, SetMode or Dispose; signals
				// that arrive before it collapse into one wake.
				resetEvent.WaitOne();

				// Color bytes sit in positions 3 to 5 of the fixed-length frame.
				Write(new byte[] { 0xa0, 0x69, 0x00, TargetColor.R, TargetColor.G, TargetColor.B, 0xff});


			}

			TurnOff();
		}

		Color TargetColor { get; set; }

		bool UseWhite { get; set; }

		public void SetMode(bool useWhite)
		{
			if (UseWhite != useWhite)
			{
				UseWhite = useWhite;
				resetEvent.Set();
			}
		}
		Thread WorkerThread { get; }

		public bool WasOn { get; private set; }

		public void SendColor(Color color)
		{
			TargetColor = color;


			resetEvent.Set();
		}

		public bool TurnOn()
		{
			return Write(new byte[] { 0xa0, 0x62, 0x01, 0x01 });
		}


		public void TurnOff()
		{
			Write(new byte[] { 0xa0, 0x62, 0x01, 0x00 });
		}

		private bool Write(byte[] data)
		{
			// If the lookup returns null, the device is reset; the base class then reconnects when
			// the next advertisement arrives.
			var characteristic = GetCharacteristic(
				"0000ffe0-0000-1000-8000-00805f9b34fb",
				"0000ffe1-0000-1000-8000-00805f9b34fb");
			if (characteristic != null)
			{
				try
				{
					var writer = new DataWriter();
					writer.WriteBytes(data);
					var status = characteristic.Characteristic.WriteValueAsync(writer.DetachBuffer()).GetAwaiter().GetResult();

					if (status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
					{
						return true;
					}
					else
					{
						ResetDevice();
					}

				}
				catch
				{
					ResetDevice();
				}


			}
			else
			{
				ResetDevice();
			}
			return false;

		}
		protected override void ResetDevice()
		{

			WasOn = false;
			base.ResetDevice();
		}

		public override void Dispose()
		{
			// The black frame goes out on the worker's final wake, before it leaves the loop and
			// writes the off command; Join waits for both.
			SendColor(Colors.Black);
			Disposed = true;
			resetEvent.Set();
			WorkerThread.Join();
			base.Dispose();
			ResetDevice();
		}
	}


}
