using System;
using System.Drawing;

namespace SimHub.ScreenCapture
{
    /// <summary>
    /// Carries one JPEG-encoded frame as produced by JpegCaptureTarget.
    /// </summary>
    public class JpegCaptureReadyEventArgs : EventArgs
    {
        public byte[] Bytes { get; }

        /// <summary>
        /// Construct EventArgs with given encoded bytes
        /// </summary>
        /// <param name="bytes"></param>
        public JpegCaptureReadyEventArgs(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    /// <summary>
    /// Bitmap is the target's shared, reused instance, not a copy. Read it under the target's
    /// bitmap lock.
    /// </summary>
    public class BitmapCaptureReadyEventArgs : EventArgs
    {
        public Bitmap Bitmap { get; }
        /// <summary>
        /// Construct EventArgs with given Bitmap
        /// </summary>
        /// <param name="bitmap"></param>
        public BitmapCaptureReadyEventArgs(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }
}
