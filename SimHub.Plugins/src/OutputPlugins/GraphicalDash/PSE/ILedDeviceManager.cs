/*
 * An LED device manager that sends colors to hardware and reports its state. Display takes color
 * sources for LEDs, buttons, encoders, matrix, raw and override states, and each group can have
 * its own brightness. Events cover before and after display, and connect, error and disconnect.
 * Other members give the serial number, firmware version, settings, last state, driver and
 * physical mapper.
 */
using System;
using System.Drawing;
using LanleLio.Mapper;
using SerialDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface ILedDeviceManager
    {
        event EventHandler BeforeDisplay;
        event EventHandler AfterDisplay;

        event EventHandler OnConnect;
        event EventHandler OnError;
        event EventHandler OnDisconnect;
        /// <summary>
        /// Brightness factors default to 1 and extraData to null, so a caller can pass only the six
        /// color sources and forceRefresh. Because the sources are Func delegates, an
        /// implementation can skip building arrays it does not use.
        /// </summary>
        void Display(Func<Color[]> leds, Func<Color[]> buttons, Func<Color[]> encoders, Func<Color[]> matrix, Func<Color[]> rawState, Func<Color[]> overrideState, bool forceRefresh, Func<object> extraData = null, double rpmBrightness = 1, double buttonsBrightness = 1, double encodersBrightness = 1, double matrixBrightness = 1);
        bool IsConnected();
        string GetSerialNumber();
        void Close();
        /// <summary>
        /// Has an event-handler shape (sender, ScanArgs), so it can be subscribed directly to a
        /// SerialDashController scan event.
        /// </summary>
        void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e);
        string GetFirmwareVersion();
        LedModuleSettings LedModuleSettings { get; set; }

        LedDeviceState LastState { get; }

        object GetDriverInstance();

        void ResetDetection();

        IPhysicalMapper GetPhysicalMapper();

        ILedDriverBase GetLedDriver();
    }
}
