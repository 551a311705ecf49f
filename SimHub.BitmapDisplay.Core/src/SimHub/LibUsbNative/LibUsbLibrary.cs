using System;
using SimHub.LibUsbNative.Interop.Linux;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.LibUsbNative.Interop.Windows.Model;

namespace SimHub.LibUsbNative
{
    /// <summary>
    /// Which libusb binary this process talks to: libusb-1.0.dll on Windows, libusb-1.0.so.0 elsewhere.
    /// A host may bind another implementation; LibUsbWindows instances made without one follow it.
    /// </summary>
    public static class LibUsbLibrary
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static ILibUsbApi Api { get; set; } = IsWindows ? new LibUsbWindowsApi() : new LibUsbLinux();
    }
}
