/*
 * Runs one DataUpdate of the first Turtle Beach device the registry lists, a TurtleBeachV1Device,
 * with a running game's frame, and checks the HID reports it writes. Reflection swaps the private
 * driver of the device's race manager for one over a TestHidDevice, whose stream keeps every
 * write. Reflection also sets the game manager and the frame's status properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameReaderCommon;
using LanleLio;
using SimHub.Plugins;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Tests.LanleLio;
using Xunit;

namespace SimHub.Tests.Devices
{
    public class TurtleBeachDeviceTests
    {
        /// <summary>
        /// A concrete status frame so the test can set its properties.
        /// </summary>
        private class CarFrame : StatusDataBase
        {
            public CarFrame() : base(true, new GameUnitSettings())
            {
            }

            public override object GetRawDataObject() => null;
        }

        [Fact]
        public void TheV1RaceDisplayGetsTheCarAndRaceInfoPacketsOfARunningGame()
        {
            var root = Path.Combine(Path.GetTempPath(), "TurtleBeachDeviceTests" + Guid.NewGuid().ToString("N"));
            var pluginManager = new PluginManager(root);
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(pluginManager, new global::LorvoTro.CodemastersF12020Manager());
            var device = (TurtleBeachV1Device)new TurtleBeachDevicesRegistry().GetDevices().First().Factory();
            // The race manager opens the driver of the attached display (HidSharp's device list); here it is on a stand-in device.
            var hid = new TestHidDevice();
            // The race manager sits in a private field of the device and its driver in a private
            // field of the generic USBGenericManager base, so both are reached by reflection
            // before the first update.
            var manager = typeof(TurtleBeachV1Device).GetField("TurtleBeachV1RaceManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            typeof(USBGenericManager<TurtleBeachV1RaceDriver, byte[]>).GetField("driver", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(manager, new TurtleBeachV1RaceDriver(hid));
            var data = new GameData { OldData = new CarFrame(), NewData = new CarFrame() };
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.Rpms)).SetValue(data.NewData, 5000d);
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.Gear)).SetValue(data.NewData, "R");
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.TyrePressureRearRight)).SetValue(data.NewData, 27.5d);

            device.DataUpdate(pluginManager, ref data);

            var writes = hid.Stream.Writes;
            // Car info, its continuation, race info: the data type is byte 5 of each header.
            Assert.Equal(new byte[] { 1, 2, 3 }, writes.Select(i => i[5]).ToArray());
            // 5000 rpm as a UInt16 in bytes 15 and 16.
            Assert.Equal(5000, BitConverter.ToUInt16(writes[0], 15));
            // Byte 21 is where the reverse gear "R" set above shows.
            Assert.Equal(0x80, writes[0][21]);
            // Rear-right pressure takes bytes 52-55; the four colour thresholds (Celsius here) follow it.
            Assert.Equal(27.5f, BitConverter.ToSingle(writes[0], 52));
            Assert.Equal(new byte[] { 80, 100, 120, 200 }, writes[0].Skip(56).Take(4).ToArray());
            // After writing its packets the device reports that it is sending.
            Assert.True(device.IsSendingData);
            Directory.Delete(root, true);
        }
    }
}
