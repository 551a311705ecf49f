using System;
using System.Linq;
using System.Collections.Generic;

namespace SerialDash
{
    /// <summary>
    /// ScanMode is read through the delegate on every access, so it can change between calls; with
    /// no delegate set, every port is scanned.
    /// </summary>
    public static class SerialPortHelper
    {
        /// <summary>
        /// Delegate for reading the scan mode.
        /// </summary>
        public static Func<SerialScanMode> ScanModeDelegate { get; set; } // this is a delegate

        public static SerialScanMode ScanMode => ScanModeDelegate?.Invoke() ?? SerialScanMode.All;

        /// <summary>
        /// List of serial port names blacklisted from dash scanning
        /// </summary>
        public static IList<string> BlackList { get; set; }

        /// <summary>
        /// List of serial port names whitelisted from dash scanning
        /// </summary>
        public static IList<string> WhiteList { get; set; }

        /// <summary>
        /// Returns all available comm port names
        /// </summary>
        /// <returns></returns>
        public static string[] GetPortNames()
        {
            // Names are upper-cased before lookup, so list entries must be upper case to match.
            // The list for the active mode must be set.
            if (ScanMode == SerialScanMode.BlackList)
                return TaltaZa.Serial.SerialPortDescriptionHelper.GetPortNames().Where(i => !BlackList.Contains(i.ToUpper())).ToArray();

            // An empty whitelist yields no ports.
            if (ScanMode == SerialScanMode.WhiteList)
                return TaltaZa.Serial.SerialPortDescriptionHelper.GetPortNames().Where(i => WhiteList.Contains(i.ToUpper())).ToArray();

            return TaltaZa.Serial.SerialPortDescriptionHelper.GetPortNames();
        }

    }
}
