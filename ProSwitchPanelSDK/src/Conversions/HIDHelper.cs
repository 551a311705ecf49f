using HidLibraryPSP;
using System.Text;

namespace ProSwitchPanelSDK.Conversions
{
    public static class HIDHelper
    {
        /// <summary>
        /// Reads the device's serial number string; null when it cannot be read or is empty. With
        /// openDevice set, a closed device is opened for the read and closed again after it.
        /// </summary>
        public static string GetSerialNumberAsString(IHidDevice device, bool openDevice)
        {
            bool opened = false;
            try
            {
                if (openDevice && !device.IsOpen)
                {
                    device.OpenDevice();
                    opened = true;
                }

                if (!device.ReadSerialNumber(out byte[] data) || data == null)
                    return null;

                // UTF-16 text, ended by the first zero character.
                string serial = Encoding.Unicode.GetString(data);
                int end = serial.IndexOf('\0');
                if (end >= 0)
                    serial = serial.Substring(0, end);

                return serial.Length == 0 ? null : serial;
            }
            finally
            {
                if (opened)
                    device.CloseDevice();
            }
        }
    }
}
