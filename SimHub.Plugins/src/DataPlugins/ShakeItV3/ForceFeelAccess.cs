/*
 * Drives an eight-motor vibration device over a serial port found by USB product ID, with callers
 * writing levels and a background thread sending them. Open finds and opens the port and starts
 * the thread. SetVibration stores a clamped level per motor, and UpdateDevice wakes the thread,
 * which sends only the motors whose level changed since its last pass. Close raises the exit flag
 * and wakes the thread, which then zeroes all motors and closes the port. The Values, OldValues
 * and ValuesChanges arrays are shared by the caller and the thread.
 */
using log4net.Repository.Hierarchy;

using Newtonsoft.Json.Linq;

using SimHub.Plugins.Styles;

using System;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using TaltaZa.Serial;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    public class ForceFeelAccess
    {
        /// <summary>
        /// Result of Open: Missing when no matching port is found, Busy when opening it throws, and
        /// Open when the thread has started.
        /// </summary>
        public enum ConnectionState
        {
            Missing = 0,
            Busy = 1,
            Open = 2,
        }

        volatile bool exitUpdateThread = false;
        Thread playbackThread = null;
        string selectedPortName;
        static object lockObj = new object();

        /// <summary>
        /// Created signaled, so the thread's first WaitOne returns at once and the first pass sends
        /// every motor.
        /// </summary>
        AutoResetEvent AutoResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// A value of -1 is never a clamped level, so after a reset every motor differs and is sent
        /// on the next pass.
        /// </summary>
        int[] OldValues = { -1, -1, -1, -1, -1, -1, -1, -1 };

        int[] Values = new int[8];
        DateTime[] ValuesChanges = new DateTime[8];

        public bool IsOpen
        {
            get;
            private set;
        }

        /// <summary>
        /// Read once per instance from the application settings, falling back to 30 when the key is
        /// absent; int.Parse throws on a non-numeric value.
        /// </summary>
        int ForceFeelUpdateDelay = int.Parse(ConfigurationManager.AppSettings["ForceFeelMotorsUpdateDelay"] ?? "30");

        public static string GetDeviceSerialPort()
        {
            var port = SerialPortDescriptionHelper.GetSerialPortFromPid(0xee96);
            return port?.PortName;
        }


        public static bool IsMatching(SerialPortDescription item)
        {
            return item?.iPID == 0xee96;
        }

        /// <summary>
        /// Returns false only if something here throws. Join waits at most 500 ms, so true can come
        /// back while the thread is still doing its cleanup writes.
        /// </summary>
        public bool Close()
        {
            try
            {
                ResetValues();
                // The flag is set under the same lock the thread reads it with, then the event is
                // signaled, so a thread blocked in WaitOne wakes and sees the flag.
                lock (lockObj)
                {

                    exitUpdateThread = true;
                    AutoResetEvent.Set();
                }
                if (playbackThread?.IsAlive ?? false)
                {
                    playbackThread.Join(500);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
            }
        }

        private void ResetValues()
        {
            OldValues = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            Values = new int[8];
            ValuesChanges = new DateTime[8];
        }

        public ConnectionState Open()
        {
            ResetValues();
            selectedPortName = GetDeviceSerialPort();
            if (selectedPortName is object)
            {
                SHSerialPort serialPort;
                try
                {

                    serialPort = new SHSerialPort(selectedPortName);
                    serialPort.BaudRate = 115200;
                    serialPort.Parity = Parity.None;
                    serialPort.StopBits = StopBits.One;
                    serialPort.DataBits = 8;
                    serialPort.Handshake = Handshake.None;
                    serialPort.ReadTimeout = 1; //to be sure there is not lag
                    serialPort.WriteTimeout = 50;
                    serialPort.NewLine = "\r"; //must be \r and not \n
                    serialPort.WriteBufferSize = 64; // 640 can be too small//256 works fine on iRacing //128 is quite laggy !! //64 seems OK since it's transient
                    serialPort.SetUsage("Forcefeel");
                    serialPort.Open();
                }
                catch
                {
                    return ConnectionState.Busy;
                }
                IsOpen = true;
                exitUpdateThread = false;
                playbackThread = new Thread(UpdateThread);
                playbackThread.Start(serialPort);
                return ConnectionState.Open;
            }

            return ConnectionState.Missing;
        }

        /// <summary>
        /// Clamps to 0..100, so 250 becomes 100, and a uint above int.MaxValue casts to a negative
        /// int and becomes 0. motorIdx must be 0..7 or the array index throws.
        /// </summary>
        public void SetVibration(int motorIdx, uint vibration)
        {
            Values[motorIdx] = Math.Max(0, Math.Min(100, (int)vibration));
        }

        public void UpdateDevice()
        {
            AutoResetEvent.Set();
        }

        private void UpdateThread(object serialPortInstance)
        {
            var serialPort = serialPortInstance as SHSerialPort;
            IsOpen = true;
            AutoResetEvent.Set();
            try
            {
                serialPort.WriteLine("A0"); //avoid toggling in the plugin !!!
                try
                {
                    serialPort.ReadExisting();
                }
                catch (Exception) { }
                while (serialPort.IsOpen)
                {
                    AutoResetEvent.WaitOne();
                    lock (lockObj)
                    {
                        if (exitUpdateThread)
                        {
                            break;
                        }
                    }
                    DateTime now = DateTime.Now;
                    for (int i = 0; i < Values.Length; i++)
                    {
                        StringBuilder command = new StringBuilder();
                        int value = Values[i];
                        // Only changed motors produce output; for motor 2 at level 45 the command
                        // is "M245" followed by a carriage return.
                        if (OldValues[i] != value)
                        {
                            ValuesChanges[i] = now;
                            OldValues[i] = value;
                            command.Append('M');
                            command.Append(i.ToString());
                            command.Append(value.ToString());
                            command.Append('\r');
                        }
                        if (command.Length > 0)
                        {
                            serialPort.Write(command.ToString());
                        }
                    }
                }

                //cleanup
                for (int motorIdx = 0; motorIdx < 8; motorIdx++)
                {
                    // After exit, each of the 8 motors gets level 0, and WriteLine ends each
                    // command with the "\r" NewLine set in Open.
                    serialPort.WriteLine("M" + motorIdx.ToString() + "0");
                }
                serialPort.Close();
            }
            catch (Exception)
            {
                // Any read or write failure closes the port and ends the thread, and IsOpen drops
                // to false below.
                serialPort?.Close();
            }
            IsOpen = false;
        }
    }
}
