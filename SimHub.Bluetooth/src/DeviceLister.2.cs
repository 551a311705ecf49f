/*
 * Watches for unpaired Bluetooth LE endpoints, reads each device's GATT services and
 * characteristics, and reports the results. Added and Updated events both go to CheckDevice, which
 * skips devices already read with Success and otherwise reads a BTDevice snapshot. A device with a
 * service UUID containing "ffd5" or "ffe0" goes into KnownDevices and raises DeviceAdded. Every
 * device read goes into DiscoveredDevices and raises DeviceScanned. The watcher restarts itself
 * whenever it stops, unless Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace SimHub.Bluetooth
{
	public class DeviceLister : IDisposable
	{
		DeviceWatcher deviceWatcher = null;
		/// <summary>
		/// Set only by Dispose, so that DeviceWatcher_Stopped stops restarting the watcher.
		/// </summary>
		bool exiting = false;



		public event EventHandler<BTDevice> DeviceAdded;

		public event EventHandler<BTDevice> DeviceScanned;


		readonly object devicesLock = new object();

		/// <summary>
		/// Guarded by devicesLock, since watcher callbacks may arrive on different threads.
		/// </summary>
		List<BTDevice> KnownDevices { get; set; }
		List<BTDevice> DiscoveredDevices { get; set; }

		public DeviceLister()
		{
			KnownDevices = new List<BTDevice>();
			DiscoveredDevices = new List<BTDevice>();
			// The selector limits results to unpaired LE devices; these two properties are
			// requested along with each one.
			var requestedProperties = new string[] { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };
			this.deviceWatcher = DeviceInformation.CreateWatcher(
				BluetoothLEDevice.GetDeviceSelectorFromPairingState(false),
					  requestedProperties,
					  DeviceInformationKind.AssociationEndpoint);

			deviceWatcher.Added += DeviceWatcher_Added;
			deviceWatcher.Updated += DeviceWatcher_Updated;


			deviceWatcher.Stopped += DeviceWatcher_Stopped;

		}

		public List<BTDevice> GetAllFoundDevices()
		{
			// Returns a copy, so callers can enumerate it while watcher threads keep adding
			// entries.
			lock (devicesLock) return DiscoveredDevices.ToList();
		}
		public void Start()
		{
			deviceWatcher.Start();

		}



		private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
		{
			CheckDevice(args.Id);

		}

		private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
		{
			if (!exiting)
			{
				deviceWatcher.Start();
			}
		}

		private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
		{
			CheckDevice(args.Id);

		}

		private void CheckDevice(string deviceId)
		{
			bool alreadyRead;
			// Only a previous Success counts as read, so a device whose read failed is read again
			// on each later Added or Updated event.
			lock (devicesLock) alreadyRead = DiscoveredDevices.Any(i => i.Id == deviceId && i.GattCommunicationStatus == SHGattCommunicationStatus.Success);
			if (!alreadyRead)
			{
				var btDevice = this.ReadDeviceSignature(deviceId);
				if (btDevice != null)
				{
					// Matching is a substring test on the UUID text, e.g.
					// "0000ffd5-0000-1000-8000-00805f9b34fb" matches "ffd5". A device with both
					// services passes both checks, so it ends up with the ffe0 UUID, and AddDevice
					// still stores it only once.
					var target1 = btDevice.Services.FirstOrDefault(i => i.Uuid.ToString().Contains("ffd5"));
					
					if (btDevice.Services.Any(i => i.Uuid.ToString().Contains("ffd5")))
					{

						btDevice.DiscriminatingServiceUUId = target1.Uuid;
						AddDevice(btDevice, KnownDevices);
						DeviceAdded?.Invoke(this, btDevice);
					}

					var target = btDevice.Services.FirstOrDefault(i => i.Uuid.ToString().Contains("ffe0"));
					if (target != null)
					{

						btDevice.DiscriminatingServiceUUId = target.Uuid;
						AddDevice(btDevice, KnownDevices);
						DeviceAdded?.Invoke(this, btDevice);
					}


					// Added even when the GATT read failed, so the recorded status lets
					// CheckDevice retry it later.
					AddDevice(btDevice, DiscoveredDevices);

					DeviceScanned?.Invoke(this, btDevice);
				}
			}
		}

		/// <summary>
		/// When true, GATT reads bypass the system cache and query the device; the value is read
		/// again at each ReadDeviceSignature call.
		/// </summary>
		public bool UseHardScan { get; set; }
		/// <summary>
		/// Reuses an existing entry for the id; a retry empties its services and reads them again.
		/// </summary>
		private BTDevice ReadDeviceSignature(string deviceId)
		{
			BTDevice result = null;
			// The platform device is disposed after the read; only the plain BTDevice snapshot is
			// kept.
			using (var btleDevice = BluetoothLEDevice.FromIdAsync(deviceId).GetAwaiter().GetResult())
			{
				if (btleDevice != null)
				{
					BTDevice deviceSignature;
					lock (devicesLock) deviceSignature = DiscoveredDevices.FirstOrDefault(i => i.Id == deviceId);
					if (deviceSignature == null)
					{
						deviceSignature = new BTDevice();
						deviceSignature.Name = btleDevice.Name;
						deviceSignature.Id = btleDevice.DeviceId;
						
						deviceSignature.BluetoothAdress = btleDevice.BluetoothAddress;

					}
					result = deviceSignature;
					deviceSignature.Services.Clear();

					var usedCacheMode = UseHardScan ? BluetoothCacheMode.Uncached : BluetoothCacheMode.Cached;
					var characteristicsResult = btleDevice.GetGattServicesAsync(usedCacheMode).GetAwaiter().GetResult();
					// A direct numeric cast, which relies on SHGattCommunicationStatus using the
					// same values as the platform status.
					deviceSignature.GattCommunicationStatus = (SHGattCommunicationStatus)characteristicsResult.Status;
					if (characteristicsResult.Status == GattCommunicationStatus.Success)
					{
						foreach (var service in characteristicsResult.Services)
						{
							var srv = new BTGattService() { Uuid = service.Uuid };
							// The service is added before its characteristics are read, so a
							// failed characteristic read leaves it with an empty list.
							deviceSignature.Services.Add(srv);
							var characteristicsResult2 = service.GetCharacteristicsAsync(usedCacheMode).GetAwaiter().GetResult();
							if (characteristicsResult2.Status == GattCommunicationStatus.Success)
							{
								foreach (var char1 in characteristicsResult2.Characteristics)
								{
									GattCharacteristicProperties properties = char1.CharacteristicProperties;
									var ch = new BTGattCharacteristic()
									{
										
										Uuid = char1.Uuid,
										Properties = (SHGattCharacteristicProperties)properties,
										UserDescription = char1.UserDescription,
										ProtectionLevel = (SHGattProtectionLevel)char1.ProtectionLevel
									};
									srv.GattCharacteristics.Add(ch);

								}
							}
							service.Dispose();
						}
					}


				}

			}
			// Null only when FromIdAsync gives no device; otherwise the entry is returned even if
			// the GATT read failed.
			return result;
		}

		void AddDevice(BTDevice lightDevice, List<BTDevice> target)
		{
			lock (devicesLock)
			{
				// Deduplicates by Id, so a re-read device, which is the same reused object, is not
				// added twice.
				if (!target.Any(i => i.Id == lightDevice.Id))
				{
					target.Add(lightDevice);
				}
			}
		}

		public void Dispose()
		{
			// Set before Stop so that the Stopped handler does not start the watcher again.
			exiting = true;
			deviceWatcher.Stop();

		}
	}
}
