/*
 * LED device manager contract: Display takes LED, button, encoder, matrix and raw colour arrays as
 * delegates, so each array is only built if invoked, plus a force-refresh flag and per-group
 * brightness values defaulting to 1. It declares events named for before and after display and for
 * connect, error and disconnect. It also exposes serial number, firmware version, last state,
 * module settings, driver instance, LED driver and physical mapper, and can reset detection or
 * close.
 */
using LanleLio.Mapper;
using SerialDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System;
using System.Drawing;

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
        /// If forceRefresh is true: no no-change detection should be made.
        /// </summary>
        void Display(Func<Color[]> leds, Func<Color[]> buttons, Func<Color[]> encoders, Func<Color[]> matrix, Func<Color[]> rawState, bool forceRefresh, Func<object> extraData = null, double rpmBrightness = 1, double buttonsBrightness = 1, double encodersBrightness = 1, double matrixBrightness = 1);

        bool IsConnected();

        string GetSerialNumber();

        void Close();

        /// <summary>
        /// Has the handler shape for SerialDashController scan events: a sender plus ScanArgs.
        /// </summary>
        void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e);

        string GetFirmwareVersion();

        LedModuleSettings LedModuleSettings { get; set; }

        LedDeviceState LastState { get; }

        object GetDriverInstance();

        void ResetDetection();

        IPhysicalMapper GetPhysicalMapper();

        LanleLio.Interfaces.ILedDriverBase GetLedDriver();
    }
}
