/*
 * Acquires a vJoy virtual device and, when that succeeds, runs a background loop that copies a
 * SimHub property to the device's Z axis about every 2 ms. The constructor checks the device
 * status, acquires the device if it is free, records axis support and the X axis maximum in a
 * FeederStatus, resets the device, and only then starts the thread. Each loop pass calls
 * Timer_Elapsed directly, which reads the property through PluginManager while Status.Connected is
 * true. Stop aborts the loop thread.
 */
using System;
using System.Timers;
using System.Threading;
using vJoyInterfaceWrap;

namespace SimHub.Plugins.VJoyFeeder
{
    class FeederCore
    {

        public vJoy Joystick { get; private set; }
        public FeederStatus Status { get; private set; }
        public PluginManager PluginManager { get; private set; }
        public uint JoystickId { get; private set; }
        /// <summary>
        /// Created in the constructor but started only after the device is acquired.
        /// </summary>
        public Thread Thread { get; private set; }

        vJoy.JoystickState iReport;
        public bool Connected = false;

        public void Stop()
        {
            try
            {
                // Any exception from Abort is swallowed, so Stop never throws from here.
                Thread.Abort();
            }
            catch { }
        }

        public FeederCore(uint id, VJoyPlugin source)
        {
            Thread = new Thread(() =>
            {
                while (true)
                {
                    // Called directly rather than from a timer, so sender and event args are null.
                    Timer_Elapsed(null, null);
                    Thread.Sleep(2);//(2ms delay = 500Hz)
                }
            });
            Thread.IsBackground = true;

            PluginManager = source.PluginManager;
            JoystickId = id;
            Status = new FeederStatus();

            Joystick = new vJoy();
            iReport = new vJoy.JoystickState();

            if (!Joystick.vJoyEnabled())
            {
                Status.Connected = false;
            }

            VjdStat status = Joystick.GetVJDStatus(id);
            // Any status other than free or owned means the device is held elsewhere, so it is
            // marked busy and the loop never starts.
            if (status != VjdStat.VJD_STAT_FREE && status != VjdStat.VJD_STAT_OWN)
            {
                Status.Connected = false;
                Status.Busy = true;
            }

            else
            {
                // A device already owned counts as not connected, as does a free one that
                // AcquireVJD fails to take; only a successful acquisition reaches the else branch.
                if (status == VjdStat.VJD_STAT_OWN || (status == VjdStat.VJD_STAT_FREE && !Joystick.AcquireVJD(id)))
                {
                    Status.Connected = false;
                }

                else
                {
                    Status.Connected = true;

                    Status.AxisXsupported = Joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_X);
                    Status.AxisYsupported = Joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_Y);
                    Status.AxisZsupported = Joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_Z);

                    long min = 0;
                    // GetVJDAxisMax writes the X axis maximum into min through the ref parameter.
                    Joystick.GetVJDAxisMax(id, HID_USAGES.HID_USAGE_X, ref min);
                    Joystick.ResetAll();

                    Status.MaxAxisValue = min;

                    // Started last, so the loop only runs once Status.Connected is true.
                    Thread.Start();
                }
            }
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Status.Connected)
            {
                
                // Convert.ToInt32 turns a missing (null) property into 0 and rounds fractional
                // values; a value that cannot be converted skips this update.
                int rx;
                try
                {
                    rx = Convert.ToInt32(PluginManager.GetPropertyValue("DataCorePlugin.ExternalScript.VJoyZ"));
                }
                catch (FormatException) { return; }
                catch (OverflowException) { return; }
                catch (InvalidCastException) { return; }
                // The value is not scaled; a property value of 16384 sets Z to 16384.
                Joystick.SetAxis(rx, JoystickId, HID_USAGES.HID_USAGE_Z);        

            }
        }

    }

    /// <summary>
    /// Filled in by the FeederCore constructor.
    /// </summary>
    public class FeederStatus
    {
        public bool Connected { get; set; }

        public bool AxisXsupported { get; set; }
        public bool AxisYsupported { get; set; }
        public bool AxisZsupported { get; set; }

        public bool Busy { get; set; }

        public long MaxAxisValue { get; internal set; }
    }
}
