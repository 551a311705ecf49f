using System.Collections.Generic;

//
// ValravoDeviceEnumerator.cs
//
// C# wrapper for device enumeration (no device lock).
//

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Metadata for one SCAP-capable Valravo device enumerated by the native runtime.
    /// </summary>
    public sealed class ValravoDeviceInfo
    {
        /// <summary>Gets or sets the stable device UID string.</summary>
        public string Uid { get; set; }

        /// <summary>Gets or sets the manufacturer identifier.</summary>
        public string ManufacturerId { get; set; }

        /// <summary>Gets or sets the manufacturer display name.</summary>
        public string ManufacturerName { get; set; }

        /// <summary>Gets or sets the product identifier.</summary>
        public string ProductId { get; set; }

        /// <summary>Gets or sets the product display name.</summary>
        public string ProductName { get; set; }

        /// <summary>Gets or sets a value indicating whether the device has a screen.</summary>
        public bool HasScreen { get; set; }

        /// <summary>Gets or sets the screen width in pixels.</summary>
        public ushort ScreenWidth { get; set; }

        /// <summary>Gets or sets the screen height in pixels.</summary>
        public ushort ScreenHeight { get; set; }

        /// <summary>Gets or sets the reported display pixel format.</summary>
        public ScapPixelFormat PixelFormat { get; set; }

        /// <summary>Gets or sets the number of LEDs exposed by the device.</summary>
        public int LedCount { get; set; }
    }

    /// <summary>
    /// Provides Valravo runtime availability together with SCAP-enumerated devices.
    /// </summary>
    public sealed class ValravoDeviceEnumerationResult
    {
        /// <summary>
        /// Only the enumeration wrapper in this assembly builds results. Callers read availability
        /// from TunerStatus. ErrorMessage is set only for the Error outcomes.
        /// </summary>
        internal ValravoDeviceEnumerationResult(
            IReadOnlyList<ValravoDeviceInfo> devices,
            ValravoTunerStatus tunerStatus,
            string errorMessage = null)
        {
            // A null list becomes an empty array, so Devices is never null, even when enumeration
            // failed or the runtime was unavailable.
            Devices = devices ?? new ValravoDeviceInfo[0];
            TunerStatus = tunerStatus;
            ErrorMessage = errorMessage;
        }

        /// <summary>Gets the enumerated SCAP devices.</summary>
        public IReadOnlyList<ValravoDeviceInfo> Devices { get; }

        /// <summary>Gets the SCAP runtime status.</summary>
        public ValravoTunerStatus TunerStatus { get; }

        /// <summary>Gets a value indicating whether SCAP is available and responsive.</summary>
        public bool IsTunerAvailable => this.TunerStatus == ValravoTunerStatus.Available;

        /// <summary>Gets a human-readable enumeration error.</summary>
        public string ErrorMessage { get; }
    }
}
