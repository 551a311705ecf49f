using Microsoft.Win32;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    class LeonardoUtilities
    {
        public static void UpdateRegistryName(string customName, int customVid, int customPid)
        {
            // Hex IDs are zero padded to four digits, e.g. VID 0x2341 gives "VID_2341". Nothing is
            // written if the key does not exist.
            RegistryKey oemKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"System\CurrentControlSet\Control\MediaProperties\PrivateProperties\Joystick\OEM\VID_" + customVid.ToString("X").PadLeft(4, '0') + "&PID_" + customPid.ToString("X").PadLeft(4, '0'), true);
            if (oemKey != null)
            {
                oemKey.SetValue("OEMName", customName);
            }
        }
        /// <summary>
        /// Opens the port at 1200 baud to request the bootloader, then waits up to 8 seconds for a
        /// new port to appear. Returns that port name, or null on timeout.
        /// </summary>
        public static string MicroReset(string comPort)
        {
            // Snapshot taken before the reset so the bootloader port can be detected as a name not
            // present before.
            var actualComports = SHSerialPort.GetPortNames().OrderBy(i => i);
            try
            {
                using (var port = new SHSerialPort(comPort))
                {
                    // Device in USB programming mode accepts 1200 bps connexions
                    port.BaudRate = 1200;
                    port.Open();

                    // Just wait a second for it to settle. We don't actually care about what is sent
                    System.Threading.Thread.Sleep(1000);
                    port.Close();

                    Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
            }

            // Force Garbage Collection for the device. After going into bootloader mode the device
            // needs to enumerate. Leaving the port 'unclosed' for any reason will leave this window. 
            // Calling this GC.Collect() is just a safety condition.
            GC.Collect();

            var d = DateTime.Now;
            while ((DateTime.Now - d).TotalSeconds < 8)
            {
                try
                {
                    var curComPorts = SHSerialPort.GetPortNames().OrderBy(i => i);
                    var newPort = curComPorts.FirstOrDefault(i => !actualComports.Contains(i));
                    if (newPort != null)
                    {
                        return newPort;
                    }
                    // The baseline advances each poll, so a port that vanished and reappears also
                    // counts as new.
                    actualComports = curComPorts;
                }
                catch
                {
                }
                // Short sleep keeps polling responsive without spinning the CPU.
                System.Threading.Thread.Sleep(5);
            }
            return null;
        }

    }
}
