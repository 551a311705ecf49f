/*
 * Holds the fixed catalogue of supported Arduino boards and the helpers the upload flow relies on
 * around it. GetBoards builds board descriptions with upload settings, a preview control and a
 * size limit. WriteBoardsFile rewrites the IDE's boards.txt from a pristine copy, optionally
 * stamping a custom USB name and PID. HexFileSize totals the data bytes of a compiled Intel HEX
 * image. CheckForKnwonDevices probes the chosen serial port for firmware that must not be
 * overwritten. CheckSerialAndBoard gates actions on both combo boxes having a selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IntelHexFormatReader;
using TaltaZa.Serial;
using TemplateFiller.PinoutControls;

namespace TemplateFiller.Utilities
{
    internal class ArduinoBoards
    {
        /// <summary>
        /// Resolved against the process's current working directory, so the result changes if the
        /// working directory is not the application folder.
        /// </summary>
        public static string GetArduinoBaseDir()
        {
            return new FileInfo(@".\ArduinoIDE\arduino-1.6.13\").FullName;
        }

        /// <summary>
        /// Builds a fresh list on each call, so every board gets new preview control instances that
        /// are not shared between callers.
        /// </summary>
        public static List<ArduinoBoard> GetBoards()
        {
            var arduinoBoards = new List<ArduinoBoard>();

            // Both Nano entries share the same Code and differ only in UploadSpeed, so Id is what
            // tells them apart.
            arduinoBoards.Add(new ArduinoBoard
                { Id = "nanoold", Code = "arduino:avr:nano:cpu=atmega328", Name = "Arduino Nano (ATMega328), old bootloader", AvrDudeProtocol = "atmega328p", UploadSpeed = 57600, PreviewControl = new Nano(), MaxSize = 30720 });
            arduinoBoards.Add(new ArduinoBoard
                { Id = "nano", Code = "arduino:avr:nano:cpu=atmega328", Name = "Arduino Nano (ATMega328), new bootloader", AvrDudeProtocol = "atmega328p", UploadSpeed = 115200, PreviewControl = new Nano(), MaxSize = 30720 });
            arduinoBoards.Add(new ArduinoBoard
                { Id = "uno", Code = "arduino:avr:uno", Name = "Arduino UNO (ATMega328p)", AvrDudeProtocol = "atmega328p", UploadSpeed = 115200, PreviewControl = new Uno(), MaxSize = 32256 });
            // Only the Mega passes an extra avrdude argument, selecting the wiring programmer.
            arduinoBoards.Add(new ArduinoBoard
                { Id = "mega2560", Code = "arduino:avr:mega:cpu=atmega2560", Name = "Arduino MEGA 2560 (ATMega2560)", AvrDudeProtocol = "atmega2560", UploadSpeed = 115200, AdditionnalAvrDudeArgs = "-cwiring", PreviewControl = new Mega(), MaxSize = 253952 });
            arduinoBoards.Add(new ArduinoBoard
                { Id = "duemilanove", Code = "arduino:avr:diecimila:cpu=atmega328", Name = "Arduino Duemilanove (ATMega328)", AvrDudeProtocol = "atmega328p", UploadSpeed = 57600, PreviewControl = new Uno(), MaxSize = 30720 });
            // The 32U4 boards use the avr109 programmer and set ComProvider to MicroReset, which
            // returns the name of the port that appears after the 1200 baud reset.
            arduinoBoards.Add(new ArduinoBoard
            {
                Id = "promicro",
                Family = "ATMega32U4",
                AllowCustomUsbName = true,
                Code = "arduino:avr:micro",
                Name = "Arduino Pro Micro (ATMega32U4)",
                AvrDudeProtocol = "atmega32u4",
                UploadSpeed = 57600,
                AvrDudeProgrammer = "avr109",
                ComProvider = LeonardoUtilities.MicroReset,
                PreviewControl = new Micro(),
                MaxSize = 28672
            });
            arduinoBoards.Add(new ArduinoBoard
            {
                Id = "leonardo",
                Family = "ATMega32U4",
                AllowCustomUsbName = true,
                Code = "arduino:avr:leonardo",
                Name = "Arduino Leonardo (ATMega32U4)",
                AvrDudeProtocol = "atmega32u4",
                UploadSpeed = 57600,
                AvrDudeProgrammer = "avr109",
                ComProvider = LeonardoUtilities.MicroReset,
                PreviewControl = new Leonardo(),
                MaxSize = 28672
            });
            return arduinoBoards;
        }



        /// <summary>
        /// Always starts from boards.original.txt, so a later call without a custom name undoes an
        /// earlier customization.
        /// </summary>
        public static void WriteBoardsFile(bool usecustomName, string customName, string customPid)
        {
            string boardFile = System.IO.File.ReadAllText(GetArduinoBaseDir() + @"\hardware\arduino\avr\boards.original.txt");
            if (usecustomName)
            {
                // Replace matches the exact placeholder text, so if the original file lacks it the
                // name and PID are silently left unchanged.
                boardFile = boardFile.Replace("custom32u.build.usb_product=\"Custom Atmega32U\"", "custom32u.build.usb_product=\"" + customName + "\"");
                boardFile = boardFile.Replace("custom32u.build.pid=0x9999", "custom32u.build.pid=" + customPid);
            }
            System.IO.File.WriteAllText(GetArduinoBaseDir() + @"\hardware\arduino\avr\boards.txt", boardFile);
        }

        public static int HexFileSize(IEnumerable<string> hexFileContents)
        {
            // Parses each line as an Intel HEX record and adds up their ByteCount fields, giving
            // the payload size rather than the file's text length.
            return hexFileContents.Sum(i => HexFileLineParser.ParseLine(i).ByteCount);
        }
        /// <summary>
        /// Returns true when the upload must be cancelled: matching firmware answered or the port
        /// is busy. Any other failure counts as nothing found.
        /// </summary>
        public static async Task<bool> CheckForKnwonDevices(ArduinoBoard selectedBoard, SerialPortDescription selectedPortDescription, Action<string> setState)
        {
            setState("Testing SMC3 ...");

            var sp = new SHSerialPort(selectedPortDescription.PortName);
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            try
            {
                sp.WriteTimeout = 1000;
                sp.ReadTimeout = 1000;
                sp.Open();
                // Waits three seconds after opening before probing, then switches to 500000 baud
                // for the version query.
                await Task.Delay(3000);
                sp.BaudRate = 500000;
                sp.Write("[ver]");
                await Task.Delay(100);
                var res = sp.ReadExisting();
                // Any reply starting with "[v" to the "[ver]" query counts as the protected
                // firmware.
                if (res.StartsWith("[v"))
                {
                    MessageBox.Show("The arduino seems to be running with SMC3/DofReality motion firmware\nFor your safety upload will be canceled.", "Existing third party firmware", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("The arduino Serial port is already in use.\nMake sure to close any applications using this serial port first.", "Serial port busy", MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }
            catch
            {
            }
            finally
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the port first, so with both unset only the port message is shown.
        /// </summary>
        public static bool CheckSerialAndBoard(ComboBox comport, ComboBox boards)
        {
            if (comport.SelectedItem == null)
            {
                MessageBox.Show("Please select a com port");
                return false;
            }
            if (boards.SelectedItem == null)
            {
                MessageBox.Show("Please select arduino board");
                return false;
            }

            return true;
        }
    }
}
