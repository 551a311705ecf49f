using System;
using System.Drawing;
using LanleLio;
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SerialDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Drives one LED device through the driver that GetDriver finds: opens it on demand (at most every
    /// ReConnectIntervalSeconds, and ReConnectAttempts times when that is set, until a USB change or
    /// ResetDetection starts over), sends each state, and drops the driver when it disconnects.
    /// </summary>
    public abstract class LedsGenericManager<T> : ILedDeviceManager where T : class, ILedDriverBase
    {
        /// <summary>
        /// MinValue lets the first Display try to open at once.
        /// </summary>
        private DateTime lastTry = DateTime.MinValue;
        private DateTime lastForcedRefresh = DateTime.MinValue;
        private int attempts;

        protected LedsGenericManager()
        {
            // Subscribed on construction and only removed in Dispose.
            USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
        }

        protected LedsGenericManager(int vid, int pid) : this()
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; }

        public int Pid { get; }

        public event EventHandler BeforeDisplay;
        public event EventHandler AfterDisplay;
        public event EventHandler OnConnect;
        public event EventHandler OnError;
        public event EventHandler OnDisconnect;

        /// <summary>The driver of the device; managers that name no driver (found by their type only) open none.</summary>
        public virtual T GetDriver() => null;

        public T Device { get; private set; }

        /// <summary>Seconds after which a state is resent even when unchanged; 0 never forces.</summary>
        public virtual int ForceRefreshDelaySeconds => 0;

        /// <summary>Open attempts before detection waits for a USB change; null tries forever.</summary>
        public virtual int? ReConnectAttempts => null;

        public virtual double ReConnectIntervalSeconds => 5;

        public LedModuleSettings LedModuleSettings { get; set; }

        public LedDeviceState LastState { get; private set; }

        private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e) => ResetDetection();

        public void ResetDetection()
        {
            attempts = 0;
            lastTry = DateTime.MinValue;
        }

        public void Display(Func<Color[]> leds, Func<Color[]> buttons, Func<Color[]> encoders, Func<Color[]> matrix, Func<Color[]> rawState, Func<Color[]> overrideState, bool forceRefresh, Func<object> extraData = null, double rpmBrightness = 1, double buttonsBrightness = 1, double encodersBrightness = 1, double matrixBrightness = 1)
        {
            try
            {
                if (Device == null)
                {
                    // Example: with 3 attempts and an interval of 5, the driver is looked for at
                    // most 3 times, 5 s apart, then not again until a USB change or
                    // ResetDetection.
                    if ((ReConnectAttempts.HasValue && attempts >= ReConnectAttempts.Value) || (DateTime.Now - lastTry).TotalSeconds < ReConnectIntervalSeconds)
                        return;
                    // The time and count are taken before GetDriver, so a failing lookup still
                    // counts as an attempt.
                    lastTry = DateTime.Now;
                    attempts++;
                    Device = GetDriver();
                    if (Device == null)
                        return;
                    // A successful open resets the count and forces a full send to the fresh
                    // device.
                    attempts = 0;
                    forceRefresh = true;
                    OnConnect?.Invoke(this, EventArgs.Empty);
                }

                if (!Device.IsConnected)
                {
                    Disconnect();
                    return;
                }

                // Example: with a delay of 10, a send is forced at least every 10 s even when
                // nothing changed.
                if (ForceRefreshDelaySeconds > 0 && (DateTime.Now - lastForcedRefresh).TotalSeconds >= ForceRefreshDelaySeconds)
                {
                    forceRefresh = true;
                    lastForcedRefresh = DateTime.Now;
                }

                BeforeDisplay?.Invoke(this, EventArgs.Empty);
                // An override state, when given, replaces the LED colours.
                var state = new LedDeviceState(overrideState?.Invoke() ?? leds?.Invoke(), buttons?.Invoke(), encoders?.Invoke(), matrix?.Invoke(), rawState?.Invoke(), rpmBrightness, buttonsBrightness, encodersBrightness, matrixBrightness)
                    .SetExtraData(extraData?.Invoke());
                // A buttons driver gets the whole state; a plain LED driver gets only the LED
                // colours. Any other driver gets nothing, yet LastState is still kept.
                if (Device is ILedButtonsDriver buttonsDriver)
                    buttonsDriver.SendLeds(state, forceRefresh);
                else if (Device is ILedDriver ledDriver)
                    ledDriver.SendLeds(state.LedsState, forceRefresh);
                LastState = state;
                AfterDisplay?.Invoke(this, EventArgs.Empty);

                // Checked again after the send, so a device lost during it is dropped now rather
                // than on the next call.
                if (!Device.IsConnected)
                    Disconnect();
            }
            catch (Exception)
            {
                // Any failure drops the driver. The next Display reopens it once the interval has
                // passed.
                OnError?.Invoke(this, EventArgs.Empty);
                Disconnect();
            }
        }

        private void Disconnect()
        {
            var device = Device;
            // Cleared before Dispose, so a throwing Dispose still leaves no driver behind.
            Device = null;
            LastState = null;
            try
            {
                device?.Dispose();
            }
            catch
            {
            }
            // OnDisconnect is raised only when a driver was actually released.
            if (device != null)
                OnDisconnect?.Invoke(this, EventArgs.Empty);
        }

        public bool IsConnected() => Device != null && Device.IsConnected;

        public string GetSerialNumber() => (Device as DriverBase)?.SerialNumber ?? (Device as IHardwareIdProvider)?.GetConnectedHardwareId();

        public string GetFirmwareVersion() => (Device as DriverBase)?.FirmwareVersion;

        public object GetDriverInstance() => Device;

        public ILedDriverBase GetLedDriver() => Device;

        public IPhysicalMapper GetPhysicalMapper() => (Device as IPhysicalMapperDriver)?.GetPhysicalMapper();

        /// <summary>Nothing to release on a serial port scan: the generic devices are USB ones.</summary>
        public virtual void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
        }

        public void Close()
        {
            try
            {
                // A failure while clearing is ignored so the driver is still released.
                Device?.Clear();
            }
            catch
            {
            }
            Disconnect();
        }

        public void Dispose()
        {
            // Unsubscribed first, so a USB change during closing no longer resets detection.
            USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
            Close();
        }
    }
}
