using System;
using System.Collections.ObjectModel;

namespace TaltaZa.Serial
{
    /// <summary>
    /// A serial port as SerialPortDescriptionHelper lists it: its name, the USB device behind it
    /// and what is known about that device's driver.
    /// </summary>
    public class SerialPortDescription : IEquatable<SerialPortDescription>
    {
        public SerialPortDescription()
        {
        }

        public SerialPortDescription(string portName, string description)
        {
            PortName = portName;
            Description = description;
        }

        public string PortName { get; set; }
        public string Description { get; set; }

        public string VID { get; set; }
        public string PID { get; set; }
        public int iVID { get; set; }
        public int iPID { get; set; }

        public ReadOnlyCollection<string> HardwareId { get; set; }
        public string DevicePath { get; set; }
        public string DriverInfName { get; set; }
        public string DriverVersion { get; set; }
        public string USBDeviceName { get; set; }

        /// <summary>
        /// Why the port should not be used by the user's devices; null when it is free to use.
        /// </summary>
        public string ReservedReason { get; set; }

        public bool IsCH340 { get; set; }
        public bool IsFakeCH340 { get; set; }
        public bool KnownDriverIncompatibility { get; set; }
        public bool IsStandardDevice { get; set; }

        /// <summary>
        /// A port remembered in the settings but not present now.
        /// </summary>
        public bool IsDisconnected { get; set; }

        /// <summary>
        /// Set on the "none" entry of a list where a port must be chosen.
        /// </summary>
        public bool IsNoneButRequired { get; set; }

        /// <summary>
        /// The text a list shows: the port name, then the description when there is one.
        /// </summary>
        public virtual string CompleteName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Description) || string.Equals(Description, PortName, StringComparison.OrdinalIgnoreCase))
                {
                    return PortName;
                }
                return PortName + " - " + Description;
            }
        }

        /// <summary>
        /// CompleteName followed by the USB VID/PID when they are known (for the logs).
        /// </summary>
        public string CompleteNameWithPidVid
        {
            get { return string.IsNullOrEmpty(VID) && string.IsNullOrEmpty(PID) ? CompleteName : CompleteName + " (VID " + VID + ", PID " + PID + ")"; }
        }

        public bool Matches(int vid, int pid)
        {
            return iVID == vid && iPID == pid;
        }

        /// <summary>
        /// Two descriptions are equal when they name the same port (ignoring case) for the same
        /// USB device.
        /// </summary>
        public bool Equals(SerialPortDescription other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(PortName, other.PortName, StringComparison.OrdinalIgnoreCase) && iVID == other.iVID && iPID == other.iPID;
        }

        public override bool Equals(object obj)
        {
            return obj is SerialPortDescription other && other.GetType() == GetType() && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = PortName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(PortName) : 0;
                hash = (hash * 397) ^ iVID;
                return (hash * 397) ^ iPID;
            }
        }

        public override string ToString()
        {
            return CompleteName;
        }
    }

    /// <summary>
    /// The USB vendor and product ids of the serial device a caller looks for.
    /// </summary>
    public class SerialPortRequest
    {
        public SerialPortRequest(int vid, int pid)
        {
            iVID = vid;
            iPID = pid;
        }

        public int iVID { get; }
        public int iPID { get; }
    }
}
