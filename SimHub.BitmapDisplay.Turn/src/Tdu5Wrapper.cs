/*
 * Declares the calls, status codes and fixed-size records of the native TDU5 library that the
 * service in TurnTDU5Service.cs uses to find, open, drive and close the device. Device discovery
 * fills a list of serial-number records, and a serial opens a handle. That handle is then passed
 * to the LED, frame and close calls.
 */
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.Turn
{
    public static class Tdu5Wrapper
    {
        /// <summary>
        /// Members take consecutive values from 0, so their order has to follow the native codes;
        /// the service's open check compares against the literal 0, which is TDU_OK.
        /// </summary>
        public enum TDU_FT_STATUS
        {
            TDU_OK = 0,
            TDU_INVALID_HANDLE,
            TDU_DEVICE_NOT_FOUND,
            TDU_DEVICE_NOT_OPENED,
            TDU_IO_ERROR,
            TDU_INSUFFICIENT_RESOURCES,
            TDU_INVALID_PARAMETER,
            TDU_INVALID_BAUD_RATE,
            TDU_DEVICE_NOT_OPENED_FOR_ERASE,
            TDU_DEVICE_NOT_OPENED_FOR_WRITE,
            TDU_FAILED_TO_WRITE_DEVICE,
            TDU_EEPROM_READ_FAILED,
            TDU_EEPROM_WRITE_FAILED,
            TDU_EEPROM_ERASE_FAILED,
            TDU_EEPROM_NOT_PRESENT,
            TDU_EEPROM_NOT_PROGRAMMED,
            TDU_INVALID_ARGS,
            TDU_NOT_SUPPORTED,
            TDU_NO_MORE_ITEMS,
            TDU_TIMEOUT,
            TDU_OPERATION_ABORTED,
            TDU_RESERVED_PIPE,
            TDU_INVALID_CONTROL_REQUEST_DIRECTION,
            TDU_INVALID_CONTROL_REQUEST_TYPE,
            TDU_IO_PENDING,
            TDU_IO_INCOMPLETE,
            TDU_HANDLE_EOF,
            TDU_BUSY,
            TDU_NO_SYSTEM_RESOURCES,
            TDU_DEVICE_LIST_NOT_READY,
            TDU_DEVICE_NOT_CONNECTED,
            TDU_INCORRECT_DEVICE_PATH,
            TDU_OTHER_ERROR,
        }
        /// <summary>
        /// The 16 characters are marshalled inline as ANSI, so each one takes one byte in the
        /// native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] serial_number;
        }
        /// <summary>
        /// Holds 16 records inline, so at most 16 serials can be reported; the service reads only
        /// the first entries, as many as the count from TDU_GetAttachedDeviceSerialNumbers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVICE_INFO_LIST
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public DEVICE_INFO[] device_infos;
        }

        /// <summary>
        /// Returns a plain count rather than a status; the service uses it as the number of filled
        /// entries in the list.
        /// </summary>
        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern uint TDU_GetAttachedDeviceSerialNumbers(out DEVICE_INFO_LIST deviceInfoListOut);

        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern TDU_FT_STATUS TDU_OpenBySerialNumber(out System.IntPtr handle, string serialNumber);

        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern TDU_FT_STATUS TDU_setLEDColors(System.IntPtr handle, byte[] ledData);

        /// <summary>
        /// Passes a managed array, which the marshaller hands to native code for the duration of
        /// the call.
        /// </summary>
        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern TDU_FT_STATUS TDU_sendFrameRGBA8888(System.IntPtr handle, byte[] pixelData);

        /// <summary>
        /// Overload taking a raw pointer, so a frame held outside managed memory, such as the
        /// mapped view used by Draw, is passed without being copied into an array first.
        /// </summary>
        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern TDU_FT_STATUS TDU_sendFrameRGBA8888(System.IntPtr handle, System.IntPtr pixelData);

        [DllImport("TDU5.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern TDU_FT_STATUS TDU_Close(System.IntPtr handle);
    }
}
