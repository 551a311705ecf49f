using System;

namespace LanleLio
{
    /// <summary>
    /// What a driver does with an open HID stream. The real wrapper passes each call to the device;
    /// a mock one answers with the mock data the caller hands in.
    /// </summary>
    public interface IHIDStreamWrapper : IDisposable
    {
        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        void Close();

        /// <summary>
        /// Reads one input report. mockBytes is what a mock stream answers; a device stream ignores it.
        /// </summary>
        byte[] Read(byte[] mockBytes = null);

        /// <summary>
        /// Gets the feature report whose id is buffer[0], filling buffer in place; a mock stream copies
        /// mockReply into it.
        /// </summary>
        void GetFeature(byte[] buffer, byte[] mockReply = null);

        void Write(byte[] buffer);

        void Write(byte[] buffer, int offset, int count);

        void SetFeature(byte[] buffer);

        void SetFeature(byte[] buffer, int offset, int count);
    }
}
