/*
 * Keeps a connection to one Bluetooth LE device, identified by address. The constructor tries to
 * connect at once and then starts an active advertisement watcher, which reconnects whenever an
 * advertisement from that address arrives while no device is held or the held one is disconnected.
 * Subclasses write through GetCharacteristic and call ResetDevice after a failure, which drops the
 * device so that the next matching advertisement reconnects. Each asynchronous platform call is
 * blocked on synchronously.
 */
using System;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;



namespace SimHub.Bluetooth
{
	public class BluetoothDeviceProxyBase : IDisposable
	{
		/// <summary>
		/// Set only by ConnectToDevice, and only when the device is connected and at least one
		/// characteristic was read; null means the proxy is waiting for an advertisement.
		/// </summary>
		BluetoothLEDevice bluetoothLEDevice = null;
		BluetoothLEAdvertisementWatcher watcher = null;
		/// <summary>
		/// Guards bluetoothLEDevice across lookups, resets and advertisement-driven reconnects,
		/// which can run on different threads.
		/// </summary>
		readonly object deviceLock = new object();

		public BluetoothDeviceProxyBase(ulong address)
		{
			Address = address;
			ConnectToDevice();
			StartScanning();
		}

		public ulong Address { get; }

		public bool Connected
		{
			get
			{
				return bluetoothLEDevice?.ConnectionStatus == BluetoothConnectionStatus.Connected;
			}
		}


		public virtual void Dispose()
		{
			bluetoothLEDevice?.Dispose();
			watcher.Stop();
		}


		public void StartScanning()
		{
			watcher = new BluetoothLEAdvertisementWatcher();

			watcher.ScanningMode = BluetoothLEScanningMode.Active;

			watcher.Received += OnAdvertisementReceived;
			watcher.Start();
		}

		internal ServiceCharacteristicTuple GetCharacteristic(string serviceuuid, string characteristicuuid)
		{
			return GetCharacteristic(Guid.Parse(serviceuuid), Guid.Parse(characteristicuuid));
		}

		internal ServiceCharacteristicTuple GetCharacteristic(Guid serviceuuid, Guid characteristicuuid)
		{
			lock (deviceLock)
			{
			if(bluetoothLEDevice == null)
				return null;

			// Services are enumerated again on every call, so each lookup asks the platform
			// afresh. The result is null if there is no device, the service or characteristic is
			// absent, or either read fails.
			var result = bluetoothLEDevice.GetGattServicesAsync().GetAwaiter().GetResult();
			if (result.Status == GattCommunicationStatus.Success)
			{
				foreach (var service in result.Services)
				{
					if(service.Uuid == serviceuuid)
					{
						var characteristicsResult = service.GetCharacteristicsAsync().GetAwaiter().GetResult();
						if (characteristicsResult.Status == GattCommunicationStatus.Success)
						{
							foreach (var char1 in characteristicsResult.Characteristics)
							{
								if (char1.Uuid == characteristicuuid)
								{
									return new ServiceCharacteristicTuple() { Service = service, Characteristic = char1 };
								}
							}
						}
					}
				}
			}
			return null;
			}
		}

		protected virtual void ResetDevice()
		{
			lock (deviceLock)
			{
				bluetoothLEDevice?.Dispose();
				bluetoothLEDevice = null;
			}
		}

		private void ConnectToDevice()
		{
			
			var btleDevice = BluetoothLEDevice.FromBluetoothAddressAsync(this.Address).GetAwaiter().GetResult();
			// Only records whether any characteristic was read; it holds the last one seen and is
			// not used beyond the null check.
			object chars = null;
			if (btleDevice != null)
			{
				// Uncached reads query the device itself rather than the system cache.
				var result = btleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached).GetAwaiter().GetResult();
				if (result.Status == GattCommunicationStatus.Success)
				{
					foreach (var service in result.Services)
					{
						var characteristicsResult = service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).GetAwaiter().GetResult();
						if (characteristicsResult.Status == GattCommunicationStatus.Success)
						{
							foreach (var char1 in characteristicsResult.Characteristics)
							{
								chars = char1;
							}
						}
					}
				}
			}

			// A device that is not connected or exposed no characteristics is disposed rather than
			// kept.
			if (btleDevice != null && btleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected && chars != null)
			{
				bluetoothLEDevice = btleDevice;
			}
			else
			{
				btleDevice?.Dispose();
			}
		}

		private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
		{

			lock (deviceLock)
			{
				// Reconnects only for advertisements from this Address; holding deviceLock keeps a
				// concurrent GetCharacteristic from seeing the device while it is being replaced.
				if ((bluetoothLEDevice == null) || (bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Disconnected))
				{
					if (args.BluetoothAddress == Address)
					{
						ConnectToDevice();
					}
				}
			}
		}
	}


}
