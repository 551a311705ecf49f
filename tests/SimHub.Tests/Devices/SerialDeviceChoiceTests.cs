using System.Collections.Generic;
using LanleLio.Interfaces;
using SimHub.BitmapDisplay.Valravo;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// Choosing which connected device a device instance drives: by serial number for the USB managers,
    /// by manufacturer/product ids for the device definitions found through the Valravo API.
    /// </summary>
    public class SerialDeviceChoiceTests
    {
        // Stands in for the hardware end of a LanleLio USB driver.
        private class Driver : IUSBDriver
        {
            public string SerialNumber;
            public bool Disposed;
            public bool IsConnected => !Disposed;
            public void Clear() { }
            public void Dispose() => Disposed = true;
        }

        private class Manager : USBGenericManagerSerial<Driver, int>
        {
            public List<(string, int)> Shown = new List<(string, int)>();
            /// <summary>
            /// A new Driver on every call, stamped with the serial number requested at that moment,
            /// so each open is a distinct object.
            /// </summary>
            public override Driver GetDriver() => new Driver { SerialNumber = requestedSerialNumber };
            protected override bool DisplayCore(Driver device, int data, bool force) { Shown.Add((device.SerialNumber, data)); return true; }
            public override IEnumerable<string> GetSerialNumbers() => new[] { "A", "B" };
        }

        [Fact]
        public void ANewSerialNumberClosesTheOpenDeviceAndTheNextFrameGoesToTheChosenOne()
        {
            var manager = new Manager();
            // The first frame opens a device with no serial number requested.
            manager.Display(1);
            var first = manager.Device;

            // Asking for null again keeps the open device.
            manager.SetSerialNumber(null);
            manager.Display(2);
            Assert.Same(first, manager.Device);

            // A different serial number disposes the open device and clears Device. The next frame
            // opens the chosen one.
            manager.SetSerialNumber("B");
            Assert.True(first.Disposed);
            Assert.Null(manager.Device);
            manager.Display(3);

            // The cast gives the array its element type; (null, 1) alone has no type.
            Assert.Equal(new[] { (null, 1), ((string)null, 2), ("B", 3) }, manager.Shown);
        }

        [Fact]
        public void ConnectIsToldOncePerOpenedDeviceAndUpdateBeforeEachFrame()
        {
            var manager = new Manager();
            var events = new List<string>();
            manager.OnConnect += (s, d) => events.Add("connect " + d.SerialNumber);
            manager.OnUpdate += (s, d) => events.Add("update " + manager.Shown.Count);

            manager.Display(1);
            manager.Display(2);
            manager.SetSerialNumber("B");
            manager.Display(3);

            // A null serial number concatenates as nothing, giving "connect ". Update fires before
            // each frame is shown, so it sees 0 and then 1 frames. Connect fires only when a
            // device is opened.
            Assert.Equal(new[] { "connect ", "update 0", "update 1", "connect B", "update 2" }, events);
        }

        [Fact]
        public void AValravoDeviceMatchesOnlyGivenIdsIgnoringCaseAndSpacesAndNeedsLeds()
        {
            var device = new ValravoDeviceInfo { ManufacturerId = "Acme", ProductId = "SC2", LedCount = 4 };

            // Surrounding spaces and letter case are ignored.
            Assert.True(new ValravoDeviceMatch(device, " acme ", "sc2", requiresScreen: false, requiresLeds: true).IsMatch);
            // A blank manufacturer id does not match.
            Assert.False(new ValravoDeviceMatch(device, "", "SC2", false, true).ManufacturerMatch);
            // Asking for a screen fails for a device that sets only LEDs.
            Assert.False(new ValravoDeviceMatch(device, "Acme", "SC2", requiresScreen: true, requiresLeds: true).IsMatch);
            device.LedCount = 0;
            // With no LEDs, a match that requires LEDs fails.
            Assert.False(new ValravoDeviceMatch(device, "Acme", "SC2", false, true).IsMatch);
        }
    }
}
