/*
 * Keeps a process-wide registry of device serial numbers grouped by vendor and product ID, and
 * checks HID devices against a requested serial. The Add methods read or receive a serial, may
 * append a suffix, and record it. The Get methods return snapshots of what was recorded. Adding
 * and matching format the suffix the same way, so recorded strings compare equal.
 */
using HidSharp;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using TaltaZa.Serial;

namespace LanleLio
{
    public static class SerialNumbersStore
    {
        /// <summary>
        /// Joins the serials known for each request and drops duplicates.
        /// </summary>
        public static IEnumerable<string> GetKnownSerialNumbers(params SerialPortRequest[] serialPortRequests) =>
            serialPortRequests.SelectMany(i => GetKnownSerialNumbers(i)).Distinct();

        /// <summary>
        /// An unseen vendor and product pair gets an empty set instead of failing; ToList copies
        /// the entries so later additions don't change the result.
        /// </summary>
        public static IEnumerable<string> GetKnownSerialNumbers(SerialPortRequest serialPortRequest) =>
            KnownIDs.GetOrAdd(GetKey(serialPortRequest.iVID, serialPortRequest.iPID), k => new ConcurrentDictionary<string, byte>())
            .ToList().Select(i => i.Key).ToList();

        public static void AddSerialNumber(int vendorId, int productId, string serialNumber, string suffix = null)
        {
            // The suffix is added only to a non-blank serial: "ABC" with suffix "L" becomes "ABC -
            // L".
            if (!string.IsNullOrWhiteSpace(serialNumber) && !string.IsNullOrWhiteSpace(suffix))
                serialNumber = $"{serialNumber} - {suffix}";
            // The inner dictionary acts as a set: the value is always 0, and adding the same
            // serial again keeps one entry.
            KnownIDs.GetOrAdd(GetKey(vendorId, productId), k => new ConcurrentDictionary<string, byte>())
                .AddOrUpdate(serialNumber, k => 0, (k, s) => 0);
        }

        private static readonly ConditionalWeakTable<HidDevice, SerialNumberCache> _serialNumberCache = new ConditionalWeakTable<HidDevice, SerialNumberCache>();
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> KnownIDs = new ConcurrentDictionary<string, ConcurrentDictionary<string, byte>>();

        /// <summary>
        /// Product ID comes first, e.g. vid 1 and pid 2 give "2,1"; every lookup uses this method,
        /// so the order stays consistent.
        /// </summary>
        private static string GetKey(int vid, int pid) => $"{pid},{vid}";

        public static void AddSerialNumber(SerialPortDescription port, string serialNumber, string suffix = null)
            => AddSerialNumber(port.iVID, port.iPID, serialNumber, suffix);
        public static void AddSerialNumber(HidDevice hidDevice, string serialNumber, string suffix = null)
            => AddSerialNumber(hidDevice.VendorID, hidDevice.ProductID, serialNumber, suffix);
        /// <summary>
        /// Any exception while reading gives null, so an unreadable device is treated like one with
        /// no serial.
        /// </summary>
        public static string GetSerialNumberSafe(this HidDevice hidDevice)
        {
            try
            {
                return hidDevice.GetSerialNumber()?.Trim();
            }
            catch
            {
                return null;
            }
        }

        public static void AddSerialNumber(HidDevice hidDevice, string suffix = null)
        {
            var sn = hidDevice.GetSerialNumberSafe()?.Trim();
            if (!string.IsNullOrWhiteSpace(sn))
                AddSerialNumber(hidDevice, sn, suffix);
        }
        public static bool IsMatchingSerialNumber(string requestedSerialNumber, HidDevice candidate, string suffix = null)
        {
            // A blank request matches every candidate.
            if (string.IsNullOrWhiteSpace(requestedSerialNumber))
                return true;

            var sn = candidate.GetSerialNumberSafe()?.Trim();
            // The suffix is applied as in AddSerialNumber, so a request taken from the known list
            // can match.
            if (!string.IsNullOrWhiteSpace(sn) && !string.IsNullOrWhiteSpace(suffix))
                sn = $"{sn} - {suffix}";

            return sn == requestedSerialNumber.Trim();
        }

        public static void AddSerialNumbers(IEnumerable<HidDevice> candidates, string suffix = null)
        {
            foreach (var candidate in candidates)
                AddSerialNumber(candidate, suffix);
        }

        private class SerialNumberCache
        {
            public string Value { get; }

            public SerialNumberCache(string value)
            {
                Value = value;
            }
        }
    }
}
