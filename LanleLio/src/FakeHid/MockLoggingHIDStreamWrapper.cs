/*
 * Stands in for a device stream on a FakeHidDevice. Writes and feature sets are logged as
 * space-separated two-digit hex bytes through SimHub logging, and nothing is sent anywhere. Reads
 * and feature gets return only the mock data the caller passes in. Timeouts are plain stored
 * values, and Dispose and Close only log.
 */
using HidSharp;
using SimHub;
using System;
using System.Linq;

namespace LanleLio.FakeHid
{
    public class MockLoggingHIDStreamWrapper : IDisposable, IHIDStreamWrapper
    {
        public FakeHidDevice Fake { get; }

        public void Dump(string header, byte[] data)
        {
        }

        public MockLoggingHIDStreamWrapper(FakeHidDevice fake)
        {
            Logging.Current.Warn("Stream on fake HID device created");
            Fake = fake;
        }

        public void Dispose()
        {
            Logging.Current.Info("DummyHIDStreamWrapper:Dispose");
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            // Only the slice starting at offset is logged; buffer 01 02 03 with offset 1 and count
            // 5 logs "02 03", since Take stops at the end of the array.
            Logging.Current.Info($"DummyHIDStreamWrapper:Write(off:{offset}, count:{count}) " + string.Join(" ", buffer.Skip(offset).Take(count).Select(i => i.ToString("X02")).ToList()));

        }

        public void Write(byte[] buffer)
        {
            Logging.Current.Info($"DummyHIDStreamWrapper:Write " + string.Join(" ", buffer.Select(i => i.ToString("X02")).ToList()));
        }

        public void Close()
        {
            Logging.Current.Info($"DummyHIDStreamWrapper:Close");

        }

        /// <summary>
        /// Stored only; nothing in this class reads either timeout.
        /// </summary>
        public int ReadTimeout { get; set; }

        public int WriteTimeout { get; set; }

        /// <summary>
        /// There is no device to read from: the mock bytes are the report.
        /// </summary>
        public byte[] Read(byte[] mockBytes = null)
        {
            // Returns null when no mock bytes are given.
            return mockBytes;
        }

        public void GetFeature(byte[] buffer, byte[] mockReply = null)
        {
            if (mockReply != null)
            {
                // Copies as many bytes as both arrays hold: a 3-byte reply into an 8-byte buffer
                // fills the first 3 and leaves the other 5 unchanged.
                Array.Copy(mockReply, buffer, Math.Min(mockReply.Length, buffer.Length));
            }
        }

        public void SetFeature(byte[] buffer)
        {
            Logging.Current.Info($"DummyHIDStreamWrapper:SetFeature " + string.Join(" ", buffer.Select(i => i.ToString("X02")).ToList()));
        }

        public void SetFeature(byte[] buffer, int offset, int count)
        {
            Logging.Current.Info($"DummyHIDStreamWrapper:SetFeature(off:{offset}, count:{count}) " + string.Join(" ", buffer.Skip(offset).Take(count).Select(i => i.ToString("X02")).ToList()));
        }
    }
}
