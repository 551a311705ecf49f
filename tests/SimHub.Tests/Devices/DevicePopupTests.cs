using System;
using System.Linq;
using System.Windows.Controls;
using SimHub.Plugins.Devices.UI;
using SimHub.Plugins.OutputPlugins.SerialComm;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// The device editor that the home page's devices widget opens (DeviceInstance.WidgetPopupControlInstance).
    /// </summary>
    public class DevicePopupTests
    {
        // The popup's controls are WPF controls, made on an STA thread: runs where WPF is.
        [WpfFact]
        public void TheHomePagePopupOfACompositeDeviceHoldsItsHeaderAndEachPartsControl()
        {
            StaThread.Run(() =>
            {
                var device = DescriptorDeviceTests.SerialLedDescriptor().BuildDevice();
                var shown = ((Panel)((UserControl)device.WidgetPopupControlInstance).Content).Children;

                Assert.IsType<DeviceHeader>(shown[0]);
                Assert.Equal(new[] { typeof(SimHub.Plugins.OutputPlugins.GraphicalDash.UI.LedbuttonsModule), typeof(CustomSerialProtocolEditor) }, shown.OfType<GroupBox>().Select(g => g.Content.GetType()));
            });
        }
    }
}
