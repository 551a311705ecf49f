/*
 * Helpers for a simple serial command protocol. Every command discards pending input, sends six
 * 0xFF bytes, then the command's characters as single bytes, then optional data. Replies are read
 * as text lines, either as trimmed strings or parsed integers. WithSerialPort opens a port at
 * 115200 baud with a 500 ms read timeout, runs one action on it, and closes the port afterwards in
 * every case.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Windows;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic
{
    internal static class OEMProtocolDriverSerialExtensions
    {
        /// <summary>
        /// The cast keeps only the low byte in the default unchecked context, so 300 is sent as 44.
        /// </summary>
        public static void SendBrightness(this SHSerialPort sp, int brightness)
        {
            sp.WriteCommand("sbrig", (byte)brightness);
        }

        private static int ReadInt(this SHSerialPort sp)
        {
            return int.Parse(sp.ReadLine());
        }

        private static string ReadLine(this SHSerialPort sp)
        {
            return sp.ReadLine();
        }

        /// <summary>
        /// int.Parse throws on a reply that is not a plain integer, and a reply slower than the
        /// read timeout throws as well. Callers rely on WithSerialPort or their own catch to handle
        /// both.
        /// </summary>
        public static int GetIntCommand(this SHSerialPort sp, string command, params byte[] leadingdata)
        {
            sp.WriteCommand(command, leadingdata);
            return sp.ReadInt();
        }

        public static string GetStringCommand(this SHSerialPort sp, string command, params byte[] leadingdata)
        {
            sp.WriteCommand(command, leadingdata);
            return sp.ReadLine().Trim();
        }

    
        /// <summary>
        /// ReadExisting drops leftover input, so the next line read belongs to this command. Each
        /// character is cast to a byte, so only the low 8 bits of non-ASCII characters are sent.
        /// </summary>
        public static void WriteCommand(this SHSerialPort sp, string command, params byte[] leadingdata)
        {
            sp.ReadExisting();
            sp.Write(new byte[] { 255, 255, 255, 255, 255, 255 }, 0, 6); // 6x 0xff as flush
            var charsCommand = command.Select(i => (byte)i).ToArray();
            sp.Write(charsCommand, 0, charsCommand.Length); // command chars      
            if (leadingdata != null && leadingdata.Length > 0)
            { sp.Write(leadingdata, 0, leadingdata.Length); } // data after command
        }

        /// <summary>
        /// When opening fails, it shows a message and returns true without running the action. An
        /// exception from the action shows a generic message and returns false. The finally block
        /// closes the port even when the action already closed it, so actions may close it
        /// themselves.
        /// </summary>
        public static bool WithSerialPort(string portName, Func<SHSerialPort, bool> action)
        {
            SHSerialPort port = null;
            try
            {
                try
                {
                    port = new SHSerialPort(portName, 115200)
                        .SetUsage("Standard device tool");
                    port.Open();
                    port.DtrEnable = true;
                    port.RtsEnable = true;
                    port.ReadTimeout = 500;
                }
                catch (Exception e)
                {
                    port?.Close();
                    MessageBox.Show("Could not open serial port, please close any application using it and retry, " + e.Message);
                    return true;
                }

                return action(port);
            }
            catch
            {
                port?.Close();
                MessageBox.Show("Something went wrong.");
                return false;
            }
            finally
            {
                port?.Close();
            }
        }
    }
}
