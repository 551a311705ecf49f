/*
 * Helpers for ATMega32U4 boards that rename the joystick's registry display name and find the port
 * a board reappears on after a reset.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace TemplateFiller.Utilities
{
    internal class LeonardoUtilities
    {
        public static void UpdateRegistryName(string customName, string customPid)
        {
            
            // Opens the key writable under the current user; if the key does not exist, nothing is
            // written.
            var key = Registry.CurrentUser.OpenSubKey(@"System\CurrentControlSet\Control\MediaProperties\PrivateProperties\Joystick\OEM\VID_9999&PID_" + customPid, true);

            if (key != null)
            {
                key.SetValue("OEMName", customName);
            }
        }

        /// <summary>
        /// Opens the port at 1200 baud, ignoring any open failure, then polls every 5 ms for up to
        /// 5 seconds. It returns the first name in the current port list that is absent from
        /// actualComports, or null on timeout.
        /// </summary>
        public static string MicroReset(string comPort)
        {
            var actualComports = SHSerialPort.GetPortNames().OrderBy(i => i);
            var sp = new SHSerialPort(comPort);
            try
            {
                sp.BaudRate = 1200;
                sp.Open();
            }
            catch (Exception)
            {

            }

            try
            {
                var timespan = DateTime.Now;

                while ((DateTime.Now - timespan).TotalSeconds < 5)
                {
                    var newComports = SHSerialPort.GetPortNames().OrderBy(i => i);

                    var newcom = newComports.FirstOrDefault(i => !actualComports.Contains(i));

                    if (newcom != null)
                    {
                        return newcom;
                    }

                    actualComports = newComports;
                    Thread.Sleep(5);
                }

                return null;
            }
            finally
            {
                // Close errors are swallowed so the found port name or null still reaches the
                // caller.
                try
                {
                    sp.Close();
                }
                catch{}
            }
        }
       
    }
}
