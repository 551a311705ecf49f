/*
 * Drives a light through one GATT characteristic using a background worker thread. SendColor and
 * SetMode store the new state and signal an AutoResetEvent; the worker wakes and writes either an
 * RGB frame or a white-level frame. A failed write calls ResetDevice, which clears WasOn, so the
 * worker sends TurnOn again before later frames. Dispose wakes the worker for a last frame and
 * then waits for it to send TurnOff.
 */
using System.Threading;
using System.Windows.Media;
using Windows.Storage.Streams;

namespace SimHub.Bluetooth
{
	public class BluetoothLightDeviceProxy : BluetoothDeviceProxyBase, IBluetoothLightDeviceProxy
	{

		private bool Disposed;
		AutoResetEvent resetEvent = new AutoResetEvent(false);
		public BluetoothLightDeviceProxy(ulong address) : base(address)
		{
			WorkerThread = new Thread(Worker);
			WorkerThread.Start();
		}

		private void Worker()
		{
			TurnOn();
			while (!Disposed)
			{
				// WasOn is false after any failed write, so TurnOn is retried on each pass until
				// it succeeds.
				if (!WasOn)
				{
					WasOn = TurnOn();
				}

				Thread.Sleep(10);
				// Several signals before a wake collapse into one, so only the latest TargetColor
				// is sent.
				resetEvent.WaitOne();

				if(!UseWhite)
				{
					Write(new byte[] { 0x56, TargetColor.R, TargetColor.G, TargetColor.B, 0x00, 0xf0, 0xaa });
				}
				else
				{
					// The white level is the average of the three channels, e.g. (255 + 0 + 0) / 3
					// = 85.
					Write(new byte[] { 0x56, 0x00, 0x00, 0x00, (byte)((TargetColor.R + TargetColor.G + TargetColor.B) / 3), 0x0f, 0xaa });
				}
				


			}

			TurnOff();
		}

		Color TargetColor { get; set; }

		bool UseWhite { get; set; }

		public void SetMode(bool useWhite)
		{
			if(UseWhite != useWhite)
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
			return Write(new byte[] { 0xcc, 0x23, 0x33 });
		}


		public void TurnOff()
		{
			Write(new byte[] { 0xcc, 0x24, 0x33 });
		}

		private bool Write(byte[] data)
		{
			// The characteristic is looked up fresh for every write; if none is found, the device
			// is reset so that the base class reconnects on the next advertisement.
			var characteristic = GetCharacteristic(
				"0000ffd5-0000-1000-8000-00805f9b34fb",
				"0000ffd9-0000-1000-8000-00805f9b34fb");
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
			// Black is queued before Disposed is set, so the worker writes black on its final
			// wake, leaves the loop and sends TurnOff before Join returns.
			SendColor(Colors.Black);
			Disposed = true;
			resetEvent.Set();
			WorkerThread.Join();
			base.Dispose();
			ResetDevice();
		}
	}


}
