/*
 * Holds the YawVR output's settings: the target address, the UDP and TCP ports (both starting at
 * 50010), a motion-compensation toggle, two seat rotation distances and an OpenXR tracker toggle.
 * Every setter skips unchanged values and then raises a change notification. TargetIPAddress also
 * notifies PortDescription, which is computed from it.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using System.Net;
using System.Xml.Serialization;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public class YawVROutputSettings : OutputSettingsBase, IPortInformation
    {
        private IPAddress targetIPAddress;

        /// <summary>
        /// IPAddress is written to and read from JSON through IPAddressConverter rather than
        /// through Json.NET's default object handling.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress TargetIPAddress
        {
            get
            {
                return targetIPAddress;
            }

            set
            {
                // The static object.Equals handles null on either side and compares addresses by
                // value, so setting an equal address or null over null raises nothing.
                if (Equals(targetIPAddress, value))
                    return;

                targetIPAddress = value;
                // PortDescription is read-only and derived from this address, so its binding is
                // told first.
                OnPropertyChanged(nameof(PortDescription));
                OnPropertyChanged(nameof(TargetIPAddress));
            }
        }

        private int udpPort = 50010;

        public int UDPPort
        {
            get
            {
                return udpPort;
            }

            set
            {
                if (udpPort == value)
                    return;

                udpPort = value;
                OnPropertyChanged(nameof(UDPPort));
            }
        }

        private int tcpPort = 50010;

        public int TCPPort
        {
            get
            {
                return tcpPort;
            }

            set
            {
                if (tcpPort == value)
                    return;

                tcpPort = value;
                OnPropertyChanged(nameof(TCPPort));
            }
        }

        /// <summary>
        /// Shows "Unset" while no target address is chosen.
        /// </summary>
        public string PortDescription => TargetIPAddress?.ToString() ?? "Unset";
        private bool useYawVRForMotionCompensation = true;

        public bool UseYawVRForMotionCompensation
        {
            get => useYawVRForMotionCompensation;
            set
            {
                if (useYawVRForMotionCompensation == value)
                    return;

                useYawVRForMotionCompensation = value;
                OnPropertyChanged(nameof(UseYawVRForMotionCompensation));
            }
        }

        private double seatRotationDistanceForward;

        public double SeatRotationDistanceForward
        {
            get => seatRotationDistanceForward;
            set
            {
                if (seatRotationDistanceForward == value)
                    return;

                seatRotationDistanceForward = value;
                OnPropertyChanged(nameof(SeatRotationDistanceForward));
            }
        }

        /// <summary>
        /// The upward distance starts at 200, while the forward distance starts at 0.
        /// </summary>
        private double seatRotationDinstanceUp = 200;

        public double SeatRotationDistanceUP
        {
            get => seatRotationDinstanceUp;
            set
            {
                if (seatRotationDinstanceUp == value)
                    return;

                seatRotationDinstanceUp = value;
                OnPropertyChanged(nameof(SeatRotationDistanceUP));
            }
        }

        private bool enableOpenXRYawVRFormatTracker = true;
        public bool EnableOpenXRYawVRFormatTracker
        {
            get => enableOpenXRYawVRFormatTracker;
            set

            {
                // The assignment after return is a separate statement, so it runs only when the
                // value differs.
                if (enableOpenXRYawVRFormatTracker == value)
                    return; enableOpenXRYawVRFormatTracker = value;
                OnPropertyChanged(nameof(EnableOpenXRYawVRFormatTracker));
            }
        }
    }
}
