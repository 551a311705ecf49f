/*
 * Keeps a connection to one heart-rate sensor and holds its latest reading. The constructor
 * connects and starts scanning on a pool task, under connectLock. After that, ReConnect runs every
 * five seconds from a delay loop and on every advertisement the watcher receives, from any
 * address. It rebuilds the connection only when no device is held or the device reports
 * Disconnected. A connection keeps the first service with a Heart Rate Measurement characteristic
 * and enables notifications, which Characteristic_ValueChanged parses into LastReading.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace SimHub.Bluetooth
{
    public class HRMonitorDevice : IDisposable
    {
        public ulong Address { get; }

        public HRMonitorDevice(ulong address)
        {
            Address = address;

            // The constructor returns at once; Connected stays false until this task has
            // connected.
            startTask=Task.Run(() =>
            {
                lock (connectLock)
                {
                    ConnectToDevice();
                    StartScanning();
                }
            });
        }

        public bool Connected { get { return bluetoothLEDevice != null && bluetoothLEDevice.ConnectionStatus == Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected; } }
        /// <summary>
        /// Null until the first notification arrives; each notification replaces it with a new
        /// object.
        /// </summary>
        public HeartRateMeasurement LastReading { get; private set; }

        private BluetoothLEDevice bluetoothLEDevice = null;
        private bool disposed = false;
        /// <summary>
        /// Lets Dispose end the five-second delay at once instead of waiting it out.
        /// </summary>
        CancellationTokenSource cancelSource = new CancellationTokenSource();
        object connectLock = new object();
        Task reconnectTask = null;
        Task startTask = null;

        private BluetoothLEAdvertisementWatcher watcher = null;

        private GattCharacteristic hrCharacteristic = null;
        private GattDeviceService hrService = null;

        /// <summary>
        /// Only the chosen heart-rate service and characteristic are recorded here, so CloseDevice
        /// releases just those.
        /// </summary>
        private HashSet<GattDeviceService> usedServices=new HashSet<GattDeviceService>();
        private HashSet<GattCharacteristic> usedCharacteristics=new HashSet <GattCharacteristic>(); 

        public void Dispose()
        {
            this.disposed = true;
            // Cancelling makes Task.Delay throw OperationCanceledException, which the reconnect
            // loop catches to end quietly.
            cancelSource?.Cancel();
            watcher?.Stop();
            CloseDevice();
        }

        public void StartScanning()
        {
            reconnectTask = Task.Run(async () =>
            {
                try
                {
                    while (!disposed)
                    {
                        // The poll keeps retrying even when no advertisement arrives.
                        await Task.Delay(5000, cancelSource.Token);
                        if (!disposed)
                            this.ReConnect();
                    }
                }
                catch (OperationCanceledException)
                { }
            });


            //start discovery to be sure to have a recent advertisement in the device cache
            watcher = new BluetoothLEAdvertisementWatcher();
            watcher.ScanningMode = BluetoothLEScanningMode.Active;

            //device advertised
            watcher.Received += (s, a) => this.ReConnect();

            watcher.Stopped += (s, a) => { };

            watcher.Start();
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var data = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(data);

            HeartRateMeasurement hrm = ProcessData(data);
            // The time is the local time of receipt, not a value sent by the sensor.
            hrm.Timestamp = DateTime.Now;
            LastReading = hrm;
        }

        private void CloseDevice()
        {
            bluetoothLEDevice?.Dispose();
            bluetoothLEDevice = null;
            hrCharacteristic = null;
            hrService = null;
            // Each recorded service and its session are disposed; characteristics are only removed
            // from their set.
            foreach (var list in usedServices.ToList())
            {
                list.Dispose();
                list.Session?.Dispose();
                usedServices.Remove(list);
            };
            foreach(var list in usedCharacteristics.ToList())
            {
                usedCharacteristics.Remove(list);
            }
        }

        private void ConnectToDevice()
        {
            if (disposed)
                return;
            lock (connectLock)
            {
                var device = BluetoothLEDevice.FromBluetoothAddressAsync(Address).GetAwaiter().GetResult();
                if (device != null && !disposed)
                {
                    // The default cache mode is used here, unlike the uncached queries in the base
                    // proxy.
                    var servicesResult = device.GetGattServicesAsync().GetAwaiter().GetResult();
                    if (servicesResult.Status == GattCommunicationStatus.Success)
                    {
                        foreach (var service in servicesResult.Services)
                        {
                            // A service whose characteristic query fails is skipped and disposed
                            // below.
                            if (service.GetCharacteristicsAsync().GetAwaiter().GetResult().Status == GattCommunicationStatus.Success)
                            {
                                var hrCharacteristic = service.GetCharacteristicsForUuidAsync(GattCharacteristicUuids.HeartRateMeasurement).GetAwaiter().GetResult().Characteristics.FirstOrDefault();
                                if (hrCharacteristic != null)
                                {
                                    usedServices.Add(service);
                                    usedCharacteristics.Add(hrCharacteristic);
                                    this.hrService = service;
                                    this.hrCharacteristic = hrCharacteristic;
                                    // Services after the match are not visited.
                                    break;
                                }
                            }

                            // Services that did not match are not recorded, so they are disposed
                            // here at once.
                            if (this.hrService != service)
                                service.Dispose();
                        }
                    }

                    if (this.hrCharacteristic != null)
                    {
                        // The handler is attached before notifications are enabled, so no
                        // notification arrives without it.
                        this.hrCharacteristic.ValueChanged += Characteristic_ValueChanged;
                        // If enabling notifications fails the recorded services and the device
                        // are closed, so a later attempt can retry.
                        if (this.hrCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify).GetAwaiter().GetResult() != GattCommunicationStatus.Success)
                        {
                            CloseDevice();
                            device.Dispose();
                        }
                        else
                            bluetoothLEDevice = device;
                    }
                    else
                    {
                        CloseDevice();
                        device.Dispose();
                    }
                }

                // Dispose can run during the blocking calls above; this closes anything that was
                // stored after it.
                if (disposed)
                    CloseDevice();
            }
        }

        /// <summary>
        /// Parses a Bluetooth Heart Rate Measurement value, with flags as the running read offset.
        /// Bit 0 of the first byte selects a 16-bit little-endian rate, and bit 3 adds a 16-bit
        /// energy field. For example {0x00, 0x48} gives 72 bpm, {0x01, 0x4B, 0x00} gives 75 bpm,
        /// and {0x08, 0x48, 0x10, 0x00} gives 72 bpm with energy 16.
        /// </summary>
        private HeartRateMeasurement ProcessData(byte[] data)
        {
            byte flags = 0;
            byte heartRateData8IsOne = data[flags];
            bool heartRateValueIs16Bit = (heartRateData8IsOne & (1 << 0)) != 0;
            bool hasEnergyReading = (heartRateData8IsOne & (1 << 3)) != 0;

            flags++;

            ushort heartRateValue;
            if (heartRateValueIs16Bit)
            {
                heartRateValue = (ushort)((data[flags + 1] << 8) + data[flags]);
                flags += 2;
            }
            else
            {
                heartRateValue = data[flags];
                flags++;
            }

            ushort energyReading = 0;
            if (hasEnergyReading)
            {
                energyReading = (ushort)((data[flags + 1] << 8) + data[flags]);
                flags += 2;
            }

            // Fields after the energy value are not read; Timestamp is set by the caller.
            return new HeartRateMeasurement()
            {
                HeartRateValue = heartRateValue,
                HasExpendedEnergy = hasEnergyReading,
                ExpendedEnergy = energyReading
            };
        }

        private void ReConnect()
        {
            if (!disposed)
            {
                lock (connectLock)
                {
                    // CloseDevice runs first so the old device and service are released before a
                    // new connection replaces them.
                    if (bluetoothLEDevice == null || bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
                    {
                        CloseDevice();
                        this.ConnectToDevice();
                    }
                }
            }
        }
    }
}
