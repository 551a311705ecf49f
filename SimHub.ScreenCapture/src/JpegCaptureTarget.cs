/*
 * Extends the bitmap target by encoding each delivered frame as JPEG at quality 75 and raising the
 * bytes as an event. The base builds the bitmap and raises its own event first; the bitmap is then
 * encoded under its lock. Encoding is skipped when nobody subscribes to the JPEG event. Encoder
 * settings are created once in the constructor and released on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Bitmap = System.Drawing.Bitmap;
using DebugProtocol = System.Diagnostics.Debugger;

namespace SimHub.ScreenCapture
{
    public class JpegCaptureTarget : BitmapCaptureTarget
    {
        
        /// <summary>
        /// The encoder parameters are released after the base has unregistered and freed the
        /// bitmap.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            myEncoderParameters?.Dispose();
            myEncoderParameter?.Dispose();
        }

        private System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
        private System.Drawing.Imaging.Encoder myEncoder;
        private System.Drawing.Imaging.EncoderParameters myEncoderParameters;
        private System.Drawing.Imaging.EncoderParameter myEncoderParameter;

        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; returns null when none
        /// matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }

            return null;
        }


        /// <summary>
        /// Uses the base defaults of no crop area and FullResolution false, so no pointer is drawn.
        /// </summary>
        public JpegCaptureTarget(MonitorCapture captureSource, int maxFPS) : 
            base(captureSource, maxFPS)
        {
            myImageCodecInfo = GetEncoderInfo("image/jpeg");
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            // Quality is passed as a long, the type the Quality encoder parameter expects.
            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 75L);
            myEncoderParameters.Param[0] = myEncoderParameter;
        }

        public event EventHandler<JpegCaptureReadyEventArgs> JpegCaptureReady ;

        internal override void TargetCaptureReady(SharpDX.DataBox mapSource, SharpDX.DXGI.OutputDescription description, int captureWidth, int captureHeight)
        {
            base.TargetCaptureReady(mapSource, description, captureWidth, captureHeight);

            if (JpegCaptureReady != null)
            {
                using (var ms = new MemoryStream())
                {

                    // Encodes the shared bitmap under the bitmap lock. If the base
                    // dropped the frame, this encodes whatever the bitmap last held.
                    lock (Bitmap)
                    {
                        Bitmap.Save(ms, myImageCodecInfo, myEncoderParameters);
                    }
                    // ToArray copies the buffer, so the bytes outlive the disposed MemoryStream.
                    JpegCaptureReady?.Invoke(this, new JpegCaptureReadyEventArgs(ms.ToArray()));
                }
            }
        }
    
    }
}
