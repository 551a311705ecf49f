/*
 * Turns a 32-bit pixel buffer into a JPEG and streams it to the dash over USB bulk pipe 1 as a
 * series of framed packets. SendBitmap copies the caller's pixels into a cached Bitmap and can
 * rotate it 180 degrees. It then encodes the image at quality 76 into a fixed 1,920,000-byte
 * buffer, and simGenImageFrameForDash cuts the JPEG into chunks of at most 0xE000 bytes. Each
 * chunk gets an image header from packImageFramePayloadForDash and is wrapped by packSimSDKFrame
 * with start marker, length, checksum and end marker. The encoder settings, bitmap, stream and
 * image frame counter are instance state shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.Altavia.AirLink.SimSDK;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using TaltaZa.DeviceInformations;

namespace SimHub.BitmapDisplay.Altavia.Dash4
{
    public class AltaviaDash4Interface
    {
        /// <summary>
        /// Largest JPEG slice carried by one packet, 57,344 bytes. It fits the 16-bit chunk-length
        /// field in the payload header, and with all headers added a packet's length field stays
        /// below 65,536.
        /// </summary>
        private const int MaxImagePayloadSize = 0xE000;

        private static LibUsbWindows LibUsbWindows = new LibUsbWindows();

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern nint memcpy(nint dest, nint src, nuint count);
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern nint memset(nint dest, int c, int byteCount);
        }
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint memcpy(nint dest, nint src, nuint count);

        /// <summary>
        /// Reused between frames and recreated only when the model's size changes.
        /// </summary>
        private Bitmap bitmap;
        private System.Drawing.Imaging.ImageCodecInfo jpgEncoder;
        private EncoderParameters myEncoderParameters;
        private MemoryStream ms;
        /// <summary>
        /// Increments once per image and wraps from 65,535 to 0; every chunk of one image carries
        /// the same value.
        /// </summary>
        private ushort nFrameIndex;
        /// <summary>
        /// All-zero pixel source for ClearScreen; only Width*Height*4 bytes of it are read,
        /// 1,536,000 for 800x480.
        /// </summary>
        private byte[] blank = new byte[3072000];
        /// <summary>
        /// Backing store for ms. A MemoryStream built over an array cannot grow, so an encoded JPEG
        /// larger than this makes the save fail.
        /// </summary>
        private byte[] buffer = new byte[1920000];

        public AltaviaDash4Interface()
        {
            // GetEncoder returns null when no installed encoder matches JPEG, and later Save calls
            // would then receive null.
            jpgEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

            // Create an Encoder object based on the GUID

            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects. In this case, there is only one
            // EncoderParameter object in the array.
            myEncoderParameters = new EncoderParameters(1);

            // Quality 76 on the 0-100 scale; lower values give smaller JPEGs and so fewer
            // 0xE000-byte packets per frame.
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 76L);
            myEncoderParameters.Param[0] = myEncoderParameter;

        }

        public unsafe void ClearScreen(nint deviceHandle, AltaviaVersionInfo model)
        {
            // Pins blank so its address stays fixed while SendBitmap copies from it.
            fixed (byte* data=blank) {
                SendBitmap(deviceHandle, (nint)data, model, false);
            }
        }

        public void SendBitmap(nint deviceHandle, nint data, AltaviaVersionInfo model,bool flipDisplay)
        {
            // Keeps one Bitmap across frames; a model of a different size disposes the old one
            // before a new one is made.
            if (bitmap == null || bitmap.Width != model.Width || bitmap.Height != model.Height)
            {
                bitmap?.Dispose();
                bitmap = new Bitmap((int)model.Width, (int)model.Height)
                ;
            }
            var bitmapData = bitmap.LockBits(Rectangle.FromLTRB(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // Copies Width*Height*4 bytes, 4 bytes per pixel as in the Format32bppArgb default of
            // new Bitmap(w, h); a 32-bit row's stride equals Width*4, so one flat copy fills the
            // image, and the source must hold at least that many bytes.
            memcpy(bitmapData.Scan0, data, (nuint)(model.Width * model.Height *4));
            bitmap.UnlockBits(bitmapData);
            if(flipDisplay)
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            if (ms == null)
                ms = new MemoryStream(buffer);
            // Rewinds instead of recreating the stream; after Save, ms.Position is the JPEG length
            // and only that many bytes are sliced, so leftover bytes from an earlier larger frame
            // are never sent.
            ms.Position = 0;
            bitmap.Save(ms, jpgEncoder, myEncoderParameters);
            List<byte[]> bf = simGenImageFrameForDash((ushort)(model.Width), (ushort)model.Height, ImageFormat.JPEG, nFrameIndex, buffer, (int)ms.Position);
            nFrameIndex++;
            foreach (byte[] buffer2 in bf)
            {
                // Chunks go out in order on pipe 1; a failed write throws, and the rest of this
                // image's chunks are not sent.
                if (!global::Altavia.SimDeviceHelper.UsbDevice.WritePipe(deviceHandle, 1, buffer2))
                {
                    throw new Exception("Altavia LCD USB connection lost : Check USB cable, EMI, USB HUBs");
                }
            }

        }

        /// <summary>
        /// Example: a 100,000-byte JPEG gives two packets, pack index 0 with offsets 0 to 57,343
        /// and pack index 1 with the remaining 42,656 bytes. A length of zero yields an empty list,
        /// so nothing is written.
        /// </summary>
        public static List<byte[]> simGenImageFrameForDash(ushort nWidth, ushort nHeight, ImageFormat stcFormat,
           ushort nFrameIndex, byte[] dImageData, int dImageDataLength)
        {
            List<byte[]> images = new List<byte[]>();

            byte bytePackIndex = 0;
            int dataOffset = 0;

            while (dataOffset < dImageDataLength)
            {
                byte[] pPayload = packImageFramePayloadForDash(
                   nWidth, nHeight, stcFormat, nFrameIndex, bytePackIndex,
                   dataOffset, dImageData, dImageDataLength
                   );

                // The wrapper's own frame index is always 0 here, while the image counter travels
                // inside the payload; group 0x02 and command 0x03 are the same for every image
                // packet.
                byte[] buffer = packSimSDKFrame(pPayload, 0, 0x02, 0x03);
                images.Add(buffer);

                dataOffset += MaxImagePayloadSize;
                // A byte, so it wraps after 256 chunks; at 0xE000 per chunk the 1,920,000-byte
                // buffer needs at most 34.
                bytePackIndex++;
            }

            return images;
        }
        private static byte[] packImageFramePayloadForDash(
           ushort nWidth, ushort nHeight, ImageFormat stcFormat,
           ushort nFrameIndex, byte bytePackIndex, int nDataOffset, byte[] dImageData, int nImageDataLength)
        {

            // Big-endian header fields: width, height, total JPEG length in 4 bytes, format code,
            // two zero bytes, frame index, pack index and this chunk's length, 16 bytes in all.
            // For 800x480 the first four bytes are 0x03 0x20 0x01 0xE0.
            var payloads = new List<byte>
           {
               (byte)(nWidth / 0x100), (byte)(nWidth % 0x100),
               (byte)(nHeight / 0x100), (byte)(nHeight % 0x100),

               (byte)(nImageDataLength / 0x1000000), (byte)(nImageDataLength / 0x10000 & 0xFF),
               (byte)(nImageDataLength / 0x100 & 0xFF), (byte)(nImageDataLength & 0xFF),

               (byte)stcFormat,

               0, 0,

               (byte)(nFrameIndex / 0x100), (byte)(nFrameIndex & 0xFF),

               bytePackIndex,

               (byte)(((nImageDataLength - nDataOffset) > MaxImagePayloadSize
                   ? MaxImagePayloadSize
                   : (nImageDataLength - nDataOffset)
                 ) / 0x100 & 0xFF),
               (byte)(((nImageDataLength - nDataOffset) > MaxImagePayloadSize
                   ? MaxImagePayloadSize
                   : (nImageDataLength - nDataOffset)
                 ) & 0xFF),


           };

            // Zero padding brings the header to 64 bytes before the image data.
            payloads.AddRange(Enumerable.Repeat((byte)(0x00), 48));

            //Image Data sector
            payloads.AddRange(dImageData.Skip(nDataOffset).Take(
               ((nImageDataLength - nDataOffset) > MaxImagePayloadSize)
               ? MaxImagePayloadSize
               : (nImageDataLength - nDataOffset)
               ));

            return payloads.ToArray();
        }

        /// <summary>
        /// Returns the first installed encoder whose format GUID matches, or null if there is none.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        private static byte[] packSimSDKFrame(byte[] pPayload, ushort nFrameIndex, byte ucGroup, byte ucCmd)
        {
            // Layout: 0x55 0xAA, a big-endian 16-bit length that counts these 12 header bytes plus
            // the payload but not the 4 trailing bytes, the frame index, two zero bytes, 0x52
            // 0x51, then group and command.
            var frames = new List<byte>
           {
               0x55, 0xAA,
               (byte)((pPayload.Length + 12) / 0x100),
               (byte)((pPayload.Length + 12) & 0xFF),

               (byte)(nFrameIndex / 0x100), (byte)(nFrameIndex & 0xFF),
               0x00, 0x00,

               0x52, 0x51,

               ucGroup,
               ucCmd
           };

            frames.AddRange(pPayload);

            // Sums every byte from the start marker through the payload; the ushort cast keeps the
            // low 16 bits, so a sum of 70,000 is stored as 4,464.
            ushort checksum = (ushort)frames.Sum(b => (int)b);

            frames.Add((byte)(checksum / 0x100));
            frames.Add((byte)(checksum & 0xFF));

            // End marker mirrors the start marker in reverse order.
            frames.Add(0xAA);
            frames.Add(0x55);

            return frames.ToArray();
        }
        /// <summary>
        /// Negative result codes throw; zero and positive codes pass.
        /// </summary>
        public void CheckResult(Result result)
        {
            if (result < 0)
            {
                throw new Exception("Altavia LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }
        /// <summary>
        /// Fixed 800x480 model; the device is not queried.
        /// </summary>
        private AltaviaVersionInfo GetScreenModelId()
        {
            return new AltaviaVersionInfo()
            {
                Height = 480,
                Width = 800
            };
        }
        public AltaviaInstanceInfo GetInstanceInfos()
        {
            var Model = GetScreenModelId();



            return new AltaviaInstanceInfo()
            {
                Model = Model,
            };
        }
        public void SetBacklight(nint deviceHandle, int backlight)
        {

        }

        public int GetBufferSize(AltaviaVersionInfo model)
        {
            // Two bytes per pixel, half of the 4 bytes per pixel that SendBitmap reads.
            return (int)(model.Width * model.Height * 2);
        }

        /// <summary>
        /// The numeric value is written as the format byte of each payload header; SendBitmap
        /// always uses JPEG, 17.
        /// </summary>
        public enum ImageFormat
        {
            PNG = 16,
            JPEG = 17
        }

    }
}
