using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SimHub.Bluetooth;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Xunit;

namespace SimHub.Tests.Bluetooth
{
    /// <summary>
    /// Over the stand-in radio (stubs/Windows); one class, so its devices in range are not shared.
    /// </summary>
    public class BluetoothTests
    {
        private static readonly Guid LightService = new Guid("0000ffd5-0000-1000-8000-00805f9b34fb");
        private static readonly Guid LightCharacteristic = new Guid("0000ffd9-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Builds a strap that offers a readable extra service besides the heart-rate one; the out
        /// parameter hands back the measurement characteristic so the test can push notifications
        /// through it.
        /// </summary>
        private static StandInDevice HeartRateStrap(ulong address, out StandInCharacteristic measurement)
        {
            measurement = new StandInCharacteristic(GattCharacteristicUuids.HeartRateMeasurement, GattCharacteristicProperties.Notify);
            return new StandInDevice("Strap", address,
                new StandInService(new Guid("00001800-0000-1000-8000-00805f9b34fb"), new StandInCharacteristic(new Guid("00002a00-0000-1000-8000-00805f9b34fb"), GattCharacteristicProperties.Read)),
                new StandInService(GattServiceUuids.HeartRate, measurement));
        }

        private static bool Within(Func<bool> done)
        {
            // Polls every 10 ms for up to 20 s; the final call of done decides, so a condition
            // that turns true right at the deadline still passes.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < until)
                Thread.Sleep(10);
            return done();
        }

        [Fact]
        public void ListersReportEveryAdvertisedDeviceAndAddTheOnesTheyRecognise()
        {
            var light = new StandInDevice("Lamp", 0x001A7DDA7113, new StandInService(LightService, new StandInCharacteristic(LightCharacteristic, GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write, "colour")));
            var strap = HeartRateStrap(0xC0FFEE000001, out _);
            var later = HeartRateStrap(0xC0FFEE000002, out _);
            // Both are in range before the listers start; later is advertised only once the
            // watchers run.
            StandInRadio.Advertise(light);
            StandInRadio.Advertise(strap);
            var lightLister = new LightDeviceLister();
            var hrLister = new HeartRateDeviceLister();
            try
            {
                var lights = new ConcurrentQueue<BTDevice>();
                var straps = new ConcurrentQueue<BTDevice>();
                // Handlers go on before Start so a device added as soon as the watcher starts is
                // not missed.
                lightLister.DeviceAdded += (s, d) => lights.Enqueue(d);
                hrLister.DeviceAdded += (s, d) => straps.Enqueue(d);
                lightLister.Start();
                hrLister.Start();

                // Each lister finds both advertised devices but raises DeviceAdded only for the
                // one it recognises, so each queue holds one entry.
                Assert.True(Within(() => lightLister.GetAllFoundDevices().Count == 2 && hrLister.GetAllFoundDevices().Count == 2));
                var lamp = Assert.Single(lights);
                Assert.Equal("Lamp", lamp.Name);
                // The 48-bit address is written as six bytes, highest first: 0x001A7DDA7113 gives
                // 00:1A:7D:DA:71:13.
                Assert.Equal("00:1A:7D:DA:71:13", lamp.AddressDescription);
                Assert.Equal(LightService, lamp.DiscriminatingServiceUUId);
                var ch = lamp.Services.Single().GattCharacteristics.Single();
                Assert.Equal(SHGattCharacteristicProperties.WriteWithoutResponse | SHGattCharacteristicProperties.Write, ch.Properties);
                Assert.Equal("colour", ch.UserDescription);
                Assert.Equal(SHGattCommunicationStatus.Success, lamp.GattCommunicationStatus);
                Assert.Equal(GattServiceUuids.HeartRate, Assert.Single(straps).DiscriminatingServiceUUId);

                // A device coming into range later is picked up by the running watcher.
                StandInRadio.Advertise(later);
                Assert.True(Within(() => straps.Count == 2));
                Assert.Equal(later.Id, straps.Last().Id);
            }
            finally
            {
                lightLister.Dispose();
                hrLister.Dispose();
                foreach (var d in new[] { light, strap, later }) StandInRadio.Remove(d);
            }
        }

        [Fact]
        public void HeartRateMonitorReadsTheNotifiedMeasurements()
        {
            var strap = HeartRateStrap(0xC0FFEE000003, out var measurement);
            StandInRadio.Advertise(strap);
            var monitor = new HRMonitorDevice(strap.BluetoothAddress);
            try
            {
                Assert.True(Within(() => monitor.Connected));
                // Connecting subscribes: the monitor has written Notify to the measurement's
                // configuration descriptor.
                Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.Notify, measurement.Configuration);

                // 16-bit rate (flags bit 0), little-endian: 0x014E.
                measurement.Notify(new byte[] { 0x01, 0x4E, 0x01 });
                Assert.True(Within(() => monitor.LastReading != null));
                // 0x4E + 0x01 × 256 = 78 + 256 = 334.
                Assert.Equal(334, monitor.LastReading.HeartRateValue);
                Assert.False(monitor.LastReading.HasExpendedEnergy);

                // 8-bit rate followed by the expended energy (flags bit 3).
                measurement.Notify(new byte[] { 0x08, 72, 0x10, 0x02 });
                Assert.Equal(72, monitor.LastReading.HeartRateValue);
                Assert.True(monitor.LastReading.HasExpendedEnergy);
                // The energy bytes 0x10, 0x02 read little-endian give 0x0210 (528); the rate 72
                // takes one byte because flags bit 0 is clear.
                Assert.Equal(0x0210, monitor.LastReading.ExpendedEnergy);
            }
            finally
            {
                monitor.Dispose();
                StandInRadio.Remove(strap);
            }
        }

        [Fact]
        public void ALightKeepsOnlyTheServicesOfItsLastWrite()
        {
            var colour = new StandInCharacteristic(LightCharacteristic, GattCharacteristicProperties.Write);
            var lamp = new StandInDevice("Lamp", 0x001A7DDA7114, new StandInService(LightService, colour));
            StandInRadio.Advertise(lamp);
            var light = new BluetoothLightDeviceProxy(lamp.BluetoothAddress, System.Windows.Media.Colors.Black);
            try
            {
                // Three colours, red 1 to 3; each write is waited for by its second byte before
                // the next is sent, so the writes land in order.
                for (byte i = 1; i <= 3; i++)
                {
                    light.SendColor(System.Windows.Media.Color.FromRgb(i, 0, 0));
                    Assert.True(Within(() => colour.Written.Any(w => w[0] == 0x56 && w[1] == i)));
                }
                // Reads the proxy's private usedServices from its base class; after three writes
                // it holds one service, not one per write.
                var services = (HashSet<GattDeviceService>)typeof(BluetoothDeviceProxyBase).GetField("usedServices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(light);
                Assert.Single(services);
            }
            finally
            {
                light.Dispose();
                StandInRadio.Remove(lamp);
            }
        }
    }
}
