//
// ScapDeviceBridge.cs
//
// C# wrapper for scap-device.h - device screen and LED output.
//

using System;
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Wraps one native SCAP device session for screen streaming and LED output, and also provides
    /// a static enumeration that gathers device descriptions through a native callback. TryOpen
    /// first creates a named mutex keyed on the upper-cased UID and waits up to 500 ms for it, and
    /// only then opens the native handle. From that point the bridge owns both the mutex and the
    /// handle until Dispose, which closes the handle before it releases the mutex. The size, format
    /// and LED-count properties query the native handle on every read rather than caching.
    /// OpenStream reports failure by throwing, while the frame methods return their native result
    /// to the caller.
    /// </summary>
    internal sealed class ScapDeviceBridge : IDisposable
    {
        /// <summary>
        /// Native session owned by this bridge; it is null after Dispose. IsConnected and
        /// StopStream check it before use, but the size, format and LED queries pass it straight to
        /// native code.
        /// </summary>
        private ScapDeviceNative.SafeDeviceHandle handle;
        /// <summary>
        /// Mutex held for the bridge's whole lifetime; ReleaseOwnership releases it and sets it to
        /// null during Dispose.
        /// </summary>
        private MutexHelper2 deviceOwnership;

        /// <summary>
        /// Short-circuits, so the native connectivity query runs only on a live handle; a nonzero
        /// native result means connected.
        /// </summary>
        public bool IsConnected => this.handle != null && !this.handle.IsInvalid &&
            ScapDeviceNative.SCAP_Device_IsConnected(this.handle) != 0;

        public ushort ScreenWidth => ScapDeviceNative.SCAP_Device_ScreenWidth(this.handle);

        public ushort ScreenHeight => ScapDeviceNative.SCAP_Device_ScreenHeight(this.handle);

        public ScapPixelFormat PixelFormat => ScapDeviceNative.SCAP_Device_ScreenPixelFormat(this.handle);

        public int LedCount => ScapDeviceNative.SCAP_Device_LedCount(this.handle);

        /// <summary>
        /// Each device reported through cb during the native call is appended to devices, and the
        /// native result is then mapped to a status. Every branch, including the exception path,
        /// returns whatever devices were collected so far.
        /// </summary>
        public static ValravoDeviceEnumerationResult Enumerate(int timeoutMs)
        {
            System.Collections.Generic.List<ValravoDeviceInfo> devices = new System.Collections.Generic.List<ValravoDeviceInfo>();
            // StringFromPointer turns null native pointers into empty strings, so the string
            // fields are never null; a nonzero hasScreen becomes true.
            ScapDeviceNative.EnumDeviceCallback cb = delegate (System.IntPtr uid, System.IntPtr manufacturerId, System.IntPtr manufacturerName,
                System.IntPtr productId, System.IntPtr productName, int hasScreen, ushort width, ushort height,
                ScapPixelFormat pixelFormat, int ledCount, System.IntPtr userData)
            {
                devices.Add(new ValravoDeviceInfo
                {
                    Uid = ScapDeviceNative.StringFromPointer(uid),
                    ManufacturerId = ScapDeviceNative.StringFromPointer(manufacturerId),
                    ManufacturerName = ScapDeviceNative.StringFromPointer(manufacturerName),
                    ProductId = ScapDeviceNative.StringFromPointer(productId),
                    ProductName = ScapDeviceNative.StringFromPointer(productName),
                    HasScreen = hasScreen != 0,
                    ScreenWidth = width,
                    ScreenHeight = height,
                    PixelFormat = pixelFormat,
                    LedCount = ledCount
                });
            };

            try
            {
                // cb reaches devices through its closure, so no user data is needed and
                // IntPtr.Zero is passed.
                ScapDeviceResult result = ScapDeviceNative.SCAP_Device_Enumerate(cb, IntPtr.Zero, timeoutMs);
                switch (result)
                {
                    // NoDevice is treated like Ok: the runtime answered and the list is simply
                    // empty.
                    case ScapDeviceResult.NoDevice:
                    case ScapDeviceResult.Ok:
                        return new ValravoDeviceEnumerationResult(
                            devices.AsReadOnly(),
                            ValravoTunerStatus.Available);

                    // Connection, session and timeout results are reported as Unavailable rather
                    // than Error, and carry no error message.
                    case ScapDeviceResult.NotConnected:
                    case ScapDeviceResult.NoSession:
                    case ScapDeviceResult.Timeout:
                        return new ValravoDeviceEnumerationResult(
                            devices.AsReadOnly(),
                            ValravoTunerStatus.Unavailable);

                    // Any other result becomes Error, with the enum name of the result in the
                    // message.
                    default:
                        return new ValravoDeviceEnumerationResult(
                            devices.AsReadOnly(),
                            ValravoTunerStatus.Error,
                            "SCAP_Device_Enumerate failed: " + result);
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions from the P/Invoke itself, such as DllNotFoundException when
                // the wrapper library cannot be loaded.
                return new ValravoDeviceEnumerationResult(
                    devices.AsReadOnly(),
                    ValravoTunerStatus.Error,
                    ex.Message);
            }
            finally
            {
                // Keeps the delegate reachable until the native call has returned, so its
                // marshalled function pointer is not collected while native code may still call
                // it.
                GC.KeepAlive(cb);
            }
        }

        /// <summary>
        /// Only TryOpen creates instances, and it hands over ownership of both the handle and the
        /// mutex.
        /// </summary>
        private ScapDeviceBridge(ScapDeviceNative.SafeDeviceHandle handle, MutexHelper2 deviceOwnership)
        {
            this.handle = handle;
            this.deviceOwnership = deviceOwnership;
        }

        /// <summary>
        /// Opens with LED control enabled.
        /// </summary>
        public static bool TryOpen(string uid, int timeoutMs, out ScapDeviceBridge bridge)
        {
            return TryOpen(uid, timeoutMs, true, out bridge);
        }

        /// <summary>
        /// Returns false only when the mutex is not obtained within 500 ms. A failed native open
        /// throws instead, and a null, empty or whitespace UID throws ArgumentException before any
        /// mutex is created.
        /// </summary>
        public static bool TryOpen(string uid, int timeoutMs, bool enableLedControl, out ScapDeviceBridge bridge)
        {
            bridge = null;
            if (String.IsNullOrWhiteSpace(uid))
            {
                throw new ArgumentException("A Valravo device UID is required", nameof(uid));
            }

            MutexHelper2 deviceOwnership = new MutexHelper2();
            // The UID is upper-cased, so UIDs that differ only in case share one mutex; for
            // example "abc" and "ABC" both map to "ValravoSimHub,ABC".
            deviceOwnership.ForceCreateSharableMutex("ValravoSimHub," + uid.ToUpperInvariant());
            if (!deviceOwnership.WaitForMutex(500))
            {
                // The lock was not obtained, so the helper is released and disposed rather than
                // kept.
                ReleaseOwnership(ref deviceOwnership);
                return false;
            }

            ScapDeviceNative.SafeDeviceHandle deviceHandle = null;
            try
            {
                ScapDeviceResult result = ScapDeviceNative.SCAP_Device_OpenEx(
                    out deviceHandle,
                    uid,
                    "SimHub Valravo display",
                    timeoutMs,
                    enableLedControl ? 1 : 0);
                // Both the result and the handle are checked, so a handle that is null or invalid
                // fails even when the result is Ok.
                if (result != ScapDeviceResult.Ok || deviceHandle == null || deviceHandle.IsInvalid)
                {
                    throw new InvalidOperationException("SCAP_Device_OpenEx failed for '" + uid + "': " + result);
                }

                bridge = new ScapDeviceBridge(deviceHandle, deviceOwnership);
                // Clearing the locals marks ownership as transferred to the bridge, so they are no
                // longer cleaned up here.
                deviceHandle = null;
                deviceOwnership = null;
                return true;
            }
            catch
            {
                // No caller receives the bridge when opening fails, so release here too.
                deviceHandle?.Dispose();
                // Releasing the mutex here lets a later TryOpen for the same UID succeed.
                ReleaseOwnership(ref deviceOwnership);
                throw;
            }
        }

        public void OpenStream()
        {
            ScapDeviceResult result = ScapDeviceNative.SCAP_Device_OpenStream(this.handle);
            if (result != ScapDeviceResult.Ok)
            {
                throw new InvalidOperationException("SCAP_Device_OpenStream failed: " + result);
            }
        }

        /// <summary>
        /// Sends the device's own reported width and height with the buffer, so the buffer has to
        /// be laid out for those dimensions and for the device's pixel format.
        /// </summary>
        public ScapFrameResult StreamFrame(IntPtr pixels)
        {
            return ScapDeviceNative.SCAP_Device_StreamFrame(
                this.handle,
                pixels,
                this.ScreenWidth,
                this.ScreenHeight);
        }

        /// <summary>
        /// Same as StreamFrame, but with a 32-bit BGRA buffer; rotate180 is passed to native code
        /// as 1 or 0.
        /// </summary>
        public ScapFrameResult StreamFrameBgra32(IntPtr pixels, bool rotate180)
        {
            return ScapDeviceNative.SCAP_Device_StreamFrameBgra32(
                this.handle,
                pixels,
                this.ScreenWidth,
                this.ScreenHeight,
                rotate180 ? 1 : 0);
        }

        /// <summary>
        /// colors.Length is sent as the count, so a null array throws NullReferenceException; any
        /// non-Ok result throws.
        /// </summary>
        public void UpdateLeds(ScapDeviceLedColor[] colors)
        {
            ScapDeviceResult result = ScapDeviceNative.SCAP_Device_UpdateLeds(this.handle, colors, colors.Length);
            if (result != ScapDeviceResult.Ok)
            {
                throw new InvalidOperationException("SCAP_Device_UpdateLeds failed: " + result);
            }
        }

        /// <summary>
        /// Does nothing when the handle is null or invalid, so it can still be called after
        /// Dispose.
        /// </summary>
        public void StopStream()
        {
            if (this.handle != null && !this.handle.IsInvalid)
            {
                ScapDeviceNative.SCAP_Device_StopStream(this.handle);
            }
        }

        /// <summary>
        /// Skips the native call when the device reports no LEDs.
        /// </summary>
        public void ClearLeds()
        {
            if (this.LedCount > 0)
            {
                ScapDeviceNative.SCAP_Device_ClearLeds(this.handle);
            }
        }

        /// <summary>
        /// Skips the native call when the device reports no LEDs, as ClearLeds does.
        /// </summary>
        public void ReleaseLeds()
        {
            if (this.LedCount > 0)
            {
                ScapDeviceNative.SCAP_Device_ReleaseLeds(this.handle);
            }
        }

        /// <summary>
        /// Disposing the SafeDeviceHandle closes the native session through ReleaseHandle. The
        /// finally block releases the mutex even if that throws, and repeated calls do nothing
        /// because both fields end up null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.handle?.Dispose();
                this.handle = null;
            }
            finally
            {
                ReleaseOwnership(ref this.deviceOwnership);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// A null argument is a no-op. The finally block disposes the helper and nulls the caller's
        /// variable through ref, even if ReleaseMutex throws.
        /// </summary>
        private static void ReleaseOwnership(ref MutexHelper2 ownership)
        {
            if (ownership == null)
            {
                return;
            }

            try
            {
                ownership.ReleaseMutex();
            }
            finally
            {
                ownership.Dispose();
                ownership = null;
            }
        }
    }
}
