using System;
using System.Text;

namespace LFSReader
{
    /// <summary>
    /// Generic and reusable extension methods of the <see cref="BeamNgManagerExtraTelemetry"/> structure.
    /// </summary>
    public static class BeamNgManagerExtraTelemetryExtensions
    {
        /// <summary>
        /// Decodes an Extra telemetry byte buffer into a <see cref="string"/>.
        /// </summary>
        /// <param name="buffer">Buffer to convert.</param>
        /// <returns>Built <see cref="string"/>.</returns>
        private static string BytestoString(byte[] buffer)
    => Encoding.UTF8.GetString(buffer).Trim('\0').Trim();

        /// <summary>
        /// Gets the current vehicle name string.
        /// </summary>
        /// <returns><see cref="string"/>.The vehicle name.</returns>
        public static string GetVehicleName(this BeamNgManagerExtraTelemetry telemetry) => BytestoString(telemetry.vehicleName);

        /// <summary>
        /// Gets the current vehicle model string.
        /// </summary>
        /// <returns><see cref="string"/>.The vehicle model.</returns>
        public static string GetVehicleModel(this BeamNgManagerExtraTelemetry telemetry) => BytestoString(telemetry.vehicleModel);

        /// <summary>
        /// Gets the current vehicle config string.
        /// </summary>
        /// <returns><see cref="string"/>.The vehicle config.</returns>
        public static string GetVehicleConfig(this BeamNgManagerExtraTelemetry telemetry) => BytestoString(telemetry.vehicleConfig);

        /// <summary>
        /// Determines whether telemetry data is considered valid.
        /// </summary>
        /// <returns><c>true</c> if [is magic valid]; otherwise, <c>false</c>.</returns>
        public static bool IsMagicValid(this BeamNgManagerExtraTelemetry telemetry) => BytestoString(telemetry.magic) == "magic" && telemetry.check == 128;
    }
}
