/*
 * Declares a managed delegate matching the Win32 resource-name enumeration callback, so a managed
 * method can be handed to native code that walks a module's named resources.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Newtonsoft.Json;

using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    /// <summary>
    /// Winapi calling convention and the Unicode charset match the native callback signature; by
    /// the Win32 rule for this callback, returning true continues the enumeration and false stops
    /// it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal delegate bool ENUMRESNAMEPROC(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);
}
