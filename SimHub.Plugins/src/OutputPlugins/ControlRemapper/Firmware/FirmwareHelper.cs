/*
 * Reads the Arduino bridge sketches embedded as resources in the assembly and pulls a firmware
 * version string out of them. GetFile finds the first manifest resource whose name contains the
 * requested file name, ignoring case, and returns its raw bytes. GetFirmwareData turns those bytes
 * into text with code page 28591. GetcurrentFirmwareVersion parses that text as Intel HEX records
 * and scans the decoded bytes for a version marker.
 */
using HidSharp;
using IntelHexFormatReader;
using LiteDB;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Firmware
{
    class FirmwareHelper
    {
        public static string GetcurrentFirmwareVersion()
        {
            // Splits on both CR and LF with empty entries dropped, so CRLF line endings give one
            // record per line and no blank records.
            var lines = GetFirmwareData(true).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The reader covers a 32768-byte memory space; each parsed cell value becomes one char
            // of the string that is searched for the marker.
            var hexFile = new HexFileReader(lines, 32768);
            var controllerDriverCode = new string(hexFile.Parse().Cells.Select(i => (char)i.Value).ToArray());
            var index = controllerDriverCode.IndexOf("123version");
            // Skips the marker plus one following char, takes the next 10 chars and trims NUL
            // padding; e.g. a marker at index 100 gives Substring(111, 10).
            var firmwarevalue = controllerDriverCode.Substring(index + 1 + "123version".Length, 10).Trim('\0');
            return firmwarevalue;


        }
        public static string GetFirmwareData(bool triple)
        {
            if (triple)
            {
                // Code page 28591 (ISO-8859-1) maps each byte to exactly one char, so the text
                // matches the resource byte for byte; true picks the multi-controller sketch,
                // false the single-controller one.
                return System.Text.Encoding.GetEncoding(28591).GetString(GetFile("SimhubControllerRemapperBridge.ino"));
            }

            return System.Text.Encoding.GetEncoding(28591).GetString(GetFile("SimhubControllerRemapperBridgeSingleController.ino"));
        }

        public static bool CaseContains(string baseString, string textToSearch, StringComparison comparisonMode)
        {
            return baseString.IndexOf(textToSearch, comparisonMode) != -1;
        }

        private static byte[] GetFile(string name)
        {
            var assembly = typeof(FirmwareUploader).Assembly;

            // Matching by substring lets the embedded name carry its namespace prefix; neither
            // search name is contained in the other sketch's resource name, so each finds its own
            // file.
            var names = assembly.GetManifestResourceNames().Where(s => CaseContains(s, name, StringComparison.InvariantCultureIgnoreCase));
            var resourceName = names.FirstOrDefault();

            // Null is returned when no resource matches or its stream cannot be opened.
            if (names.Any())
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        return null;

                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    return bytes;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
