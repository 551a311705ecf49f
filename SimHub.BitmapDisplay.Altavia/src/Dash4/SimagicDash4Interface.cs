/*
 * Turns a raw 32-bit pixel buffer into a JPEG and sends it to a Simagic dash over WinUSB.
 * SendBitmap copies the pixels into a cached Bitmap and can rotate it 180 degrees. It then encodes
 * it at quality 76 into a fixed byte buffer and passes the encoded bytes to
 * simGenImageFrameForDash. That method splits the bytes into slices of at most 0xe000 bytes and
 * gives each slice a 64-byte image header, and packSimSDKFrame wraps each one in an outer frame
 * with marker bytes and a checksum. The frames are written in order to pipe 1, and a per-instance
 * counter gives all slices of one image the same frame index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using LanleLio;
using Simagic;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;

namespace SimHub.BitmapDisplay.Altavia.Dash4
{
    public class SimagicDash4Interface
    {
        /// <summary>
        /// Largest image slice per USB frame is 0xe000 = 57344 bytes, so a 120000-byte JPEG is sent
        /// as slices of 57344, 57344 and 5312 bytes.
        /// </summary>
        private const int MaxImagePayloadSize = 0xe000;

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        private static readonly LibUsbWindows LibUsbWindows = new LibUsbWindows();

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }



        /// <summary>
        /// All-zero pixel source for ClearScreen; it must hold at least Width*Height*4 bytes of the
        /// current model, since SendBitmap reads that many from it.
        /// </summary>
        private byte[] blank = new byte[3072000];
        /// <summary>
        /// Backing array for the JPEG stream; a MemoryStream over a fixed array cannot grow, so an
        /// encoded image has to fit in these 1920000 bytes.
        /// </summary>
        private byte[] buffer = new byte[1920000];

        /// <summary>
        /// Sends a blank image through the normal SendBitmap path, unflipped; the array is pinned
        /// only for the length of the call because SendBitmap reads it through a raw pointer.
        /// </summary>
        public void ClearScreen(IntPtr deviceHandle, SimagicVersionInfo model)
        {
            unsafe
            {
                fixed (byte* blankp = blank)
                {
                    SendBitmap(deviceHandle, (IntPtr)blankp, model, false);
                }
            }
        }

        /// <summary>
        /// Reused between frames and recreated only when the model's width or height changes.
        /// </summary>
        private Bitmap bitmap;
        private ImageCodecInfo jpgEncoder;
        private EncoderParameters myEncoderParameters;
        /// <summary>
        /// Created on the first send over buffer and rewound for each frame; its Position after
        /// Save is the encoded length.
        /// </summary>
        private MemoryStream ms;
        /// <summary>
        /// Image sequence number written into every slice header; ushort arithmetic wraps from
        /// 65535 back to 0.
        /// </summary>
        private ushort nFrameIndex;

        /// <summary>
        /// Returns the installed GDI+ encoder whose FormatID matches the format's Guid, or null
        /// when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                {

                    return codec;
                }
            }
            return null;
        }



        /// <summary>
        /// Looks up the JPEG encoder once and fixes the quality parameter at 76 for every frame
        /// sent by this instance.
        /// </summary>
        public SimagicDash4Interface()
        {
            jpgEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
            var myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 76L);
            myEncoderParameters.Param[0] = myEncoderParameter;
        }

        /// <summary>
        /// data must point to at least Width*Height*4 bytes. A new Bitmap of that size uses 32 bits
        /// per pixel, so each row is exactly Width*4 bytes and one memcpy fills the whole image.
        /// Throws if any slice fails to write.
        /// </summary>
        public void SendBitmap(IntPtr deviceHandle, IntPtr data, SimagicVersionInfo model, bool flipDisplay)
        {
            if (bitmap == null || bitmap.Width != model.Width || bitmap.Height != model.Height)
            {
                bitmap?.Dispose();
                bitmap = new Bitmap(model.Width, model.Height);
            }

            var bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

            memcpy(bmpData.Scan0, data, (UIntPtr)(model.Width * model.Height * 4));

            bitmap.UnlockBits(bmpData);
            if (flipDisplay)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            // Rewinding instead of allocating leaves older bytes after the new image in buffer,
            // but only the length up to Position is passed on.
            ms = ms ?? new MemoryStream(buffer);
            ms.Position = 0;
            bitmap.Save(ms, jpgEncoder, myEncoderParameters);

            // The frame index is read before it is incremented, so the first image goes out with
            // index 0.
            List<byte[]> lstBuffers = simGenImageFrameForDash(model.Width, model.Height, ImageFormat.JPEG, nFrameIndex, buffer, (int)ms.Position);
            this.nFrameIndex++;
            foreach (byte[] buffer4 in lstBuffers)
            {
                // A failed write on any slice stops the remaining slices of this image with an
                // exception.
                if (!SimDeviceHelper.UsbDevice.WritePipe(deviceHandle, 1, buffer4))
                {
                    throw new Exception("Simagic LCD USB connection lost : Check USB cable, EMI, USB HUBs");
                }
            }
        }

        /// <summary>
        /// Walks the encoded data in steps of MaxImagePayloadSize and builds one framed packet per
        /// step, with packIndex 0, 1, 2 and so on; a zero length yields an empty list. The outer
        /// frame index is fixed at 0 with group 2 and command 3, while the image sequence travels
        /// in the inner header.
        /// </summary>
        public static List<byte[]> simGenImageFrameForDash(ushort nWidth, ushort nHeight, ImageFormat stcFormat, ushort nFrameIndex, byte[] dImageData, int dImageDataLength)
        {
            List<byte[]> list = new List<byte[]>();
            byte packIndex;
            int nDataOffset = 0;
            for (packIndex = 0; nDataOffset < dImageDataLength; packIndex = (byte)(packIndex + 1))
            {
                byte[] item = packSimSDKFrame(packImageFramePayloadForDash(nWidth, nHeight, stcFormat, nFrameIndex, packIndex, nDataOffset, dImageData, dImageDataLength), 0, 2, 3);
                list.Add(item);
                nDataOffset += MaxImagePayloadSize;
            }
            return list;
        }

        /// <summary>
        /// Builds the 64-byte slice header followed by the slice data, with all multi-byte fields
        /// big-endian. The fields are width and height as two bytes each (800 becomes 0x03 0x20),
        /// total image length as four bytes, format, two zero bytes, frame index, slice index, this
        /// slice's length, then 48 zero bytes.
        /// </summary>
        private static byte[] packImageFramePayloadForDash(ushort nWidth, ushort nHeight, ImageFormat stcFormat, ushort nFrameIndex, byte bytePackIndex, int nDataOffset, byte[] dImageData, int nImageDataLength)
        {
            List<byte> list = new List<byte>
            {
                (byte)(nWidth / 0x100),
                (byte)(nWidth % 0x100),
                (byte)(nHeight / 0x100),
                (byte)(nHeight % 0x100)
            };
            // Slice length is whatever remains after nDataOffset, capped at 57344; for a
            // 120000-byte image at offset 114688 it is 5312.
            int count = nImageDataLength - nDataOffset;
            if (count > MaxImagePayloadSize)
            {
                count = MaxImagePayloadSize;
            }
            list.Add((byte)(nImageDataLength / 0x1000000));
            list.Add((byte)((nImageDataLength / 0x10000) & 0xff));
            list.Add((byte)((nImageDataLength / 0x100) & 0xff));
            list.Add((byte)(nImageDataLength & 0xff));
            list.Add((byte)stcFormat);
            list.AddRange(Enumerable.Repeat((byte)0, 2));
            list.Add((byte)(nFrameIndex / 0x100));
            list.Add((byte)(nFrameIndex & 0xff));
            list.Add(bytePackIndex);
            list.Add((byte)((count / 0x100) & 0xff));
            list.Add((byte)(count & 0xff));
            list.AddRange(Enumerable.Repeat((byte)0, 48));
            list.AddRange(dImageData.Skip(nDataOffset).Take(count));
            return list.ToArray();
        }

        /// <summary>
        /// Values written as the format byte of each slice header.
        /// </summary>
        public enum ImageFormat
        {
            PNG = 0x10,
            JPEG = 0x11
        }

        /// <summary>
        /// Wraps a payload in the outer frame: two leading marker bytes, then a big-endian length
        /// equal to payload length plus 12, and the frame index. Two zero bytes, two fixed bytes,
        /// group and command follow, then the payload, a checksum and two closing marker bytes.
        /// </summary>
        private static byte[] packSimSDKFrame(byte[] pPayload, ushort nFrameIndex, byte ucGroup, byte ucCmd)
        {
            List<byte> list = new List<byte>
            {
                0x55,
                0xAA
            };
            ushort frameLength = (ushort)(pPayload.Length + 12);
            list.Add((byte)(frameLength / 0x100));
            list.Add((byte)(frameLength & 0xff));
            list.Add((byte)(nFrameIndex / 0x100));
            list.Add((byte)(nFrameIndex & 0xff));
            list.AddRange(Enumerable.Repeat<byte>(0, 2));
            list.Add(0x52);
            list.Add(0x51);
            list.Add(ucGroup);
            list.Add(ucCmd);
            list.AddRange(pPayload);
            // The checksum is the sum of every byte added so far, leading markers and header
            // included, kept to its low 16 bits and stored big-endian; a sum of 70000 is stored as
            // 4464, that is 0x11 0x70.
            ushort checksum = (ushort)list.Sum(b=>b);
            list.Add((byte)(checksum / 0x100));
            list.Add((byte)(checksum & 0xff));
            list.Add(0xAA);
            list.Add(0x55);
            return list.ToArray();
        }


        /// <summary>
        /// Throws for any negative result code; zero and positive codes pass silently.
        /// </summary>
        public void CheckResult(Result result)
        {
            if ((int)result < 0)
            {
                throw new Exception("Simagic LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }






        /// <summary>
        /// Fills a SimagicVersionInfo with only the resolution looked up for the USB product id.
        /// </summary>
        private SimagicVersionInfo GetScreenModelId(int productId)
        {
            ushort Width, Height;
            SimagicUsbIds.GetDisplayResolution(productId, out Width, out Height);

            SimagicVersionInfo versionInfo = new SimagicVersionInfo();
            versionInfo.Width = Width;
            versionInfo.Height = Height;
            return versionInfo;
        }

        public SimagicInstanceInfo GetInstanceInfos(int productId)
        {
            var Model = GetScreenModelId(productId);

            SimagicInstanceInfo simagicInstanceInfo = new SimagicInstanceInfo();
            simagicInstanceInfo.Model = Model;
            return simagicInstanceInfo;
        }

        public void SetBacklight(IntPtr deviceHandle, int backlight)
        {
        }

        public int GetBufferSize(SimagicVersionInfo model)
        {
            return model.Width * model.Height * 2;
        }
    }
}
