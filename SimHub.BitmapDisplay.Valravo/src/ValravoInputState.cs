//
// ScapInputBridge.cs
//
// C# wrapper for scap-device.h peripheral input state reads.
//

using SimHub.BitmapDisplay.Core;
using System;

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Reads button, multiswitch and analog input state for a device identified by manufacturer and
    /// product IDs, using one shared native input reader that is created on first use. Each read
    /// validates its arguments, locks Sync, creates the reader again if needed, and calls native
    /// code with the trimmed IDs. An invalid argument, a failed reader, or any non-Ok result yields
    /// null instead of an exception.
    /// </summary>
    public static class ValravoInputState
    {
        /// <summary>
        /// Serializes all reads and reader creation, because the reader field is shared static
        /// state.
        /// </summary>
        private static readonly object Sync = new object();
        /// <summary>
        /// Created lazily by EnsureReader; once valid, none of these methods dispose it.
        /// </summary>
        private static ScapDeviceNative.SafeInputReaderHandle reader;

        public static bool? ReadButton(string manufacturerId, string productId, int buttonId)
        {
            // Accepts button IDs 0 to 127; for example, 128 returns null without any native call.
            if (!HasDeviceIds(manufacturerId, productId) || buttonId < 0 || buttonId >= 128)
            {
                return null;
            }

            lock (Sync)
            {
                if (!EnsureReader())
                {
                    return null;
                }

                ScapDeviceResult result = ScapDeviceNative.SCAP_Input_ReadButton(
                    reader,
                    manufacturerId.Trim(),
                    productId.Trim(),
                    buttonId,
                    out int pressed);
                if (result != ScapDeviceResult.Ok)
                {
                    return null;
                }

                // A nonzero native value maps to true.
                return pressed != 0;
            }
        }

        public static int? ReadMultiswitch(string manufacturerId, string productId, int multiswitchId)
        {
            // Accepts multiswitch IDs 0 to 5.
            if (!HasDeviceIds(manufacturerId, productId) || multiswitchId < 0 || multiswitchId >= 6)
            {
                return null;
            }

            lock (Sync)
            {
                if (!EnsureReader())
                {
                    return null;
                }

                ScapDeviceResult result = ScapDeviceNative.SCAP_Input_ReadMultiswitch(
                    reader,
                    manufacturerId.Trim(),
                    productId.Trim(),
                    multiswitchId,
                    out int zone);
                // A non-Ok result returns null.
                return result == ScapDeviceResult.Ok ? zone : null;
            }
        }

        public static double? ReadAnalogInput(string manufacturerId, string productId, int inputId)
        {
            // Accepts analog input IDs 0 to 3.
            if (!HasDeviceIds(manufacturerId, productId) || inputId < 0 || inputId >= 4)
            {
                return null;
            }

            lock (Sync)
            {
                if (!EnsureReader())
                {
                    return null;
                }

                ScapDeviceResult result = ScapDeviceNative.SCAP_Input_ReadAnalog(
                    reader,
                    manufacturerId.Trim(),
                    productId.Trim(),
                    inputId,
                    out double value);
                return result == ScapDeviceResult.Ok ? value : null;
            }
        }

        /// <summary>
        /// Creates the reader again when it is missing, invalid or closed. A failure leaves the
        /// field null and returns false, so the next call tries again.
        /// </summary>
        private static bool EnsureReader()
        {
            if (reader == null || reader.IsInvalid || reader.IsClosed)
            {
                reader?.Dispose();
                reader = null;
                ScapDeviceResult createResult = ScapDeviceNative.SCAP_Input_Create(out reader);
                if (createResult != ScapDeviceResult.Ok || reader == null || reader.IsInvalid)
                {
                    reader?.Dispose();
                    reader = null;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rejects a null, empty or whitespace-only value for either ID.
        /// </summary>
        private static bool HasDeviceIds(string manufacturerId, string productId)
        {
            return !String.IsNullOrWhiteSpace(manufacturerId) && !String.IsNullOrWhiteSpace(productId);
        }
    }
}
