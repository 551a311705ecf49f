/*
 * Turns a raw 32-bit pixel buffer into a JPEG and sends it over USB to a dash screen as a series
 * of framed chunks. SendBitmap reuses one Bitmap, one MemoryStream over a fixed byte array and the
 * JPEG encoder settings built in the constructor. It hands the encoded bytes to
 * SimSDK.DashFrame.GetScreenFrame for chunking and writes each chunk to pipe 0x01. An instance
 * counter is stamped into every chunk of one image and advances once per completed send. The
 * static simGenImageFrameForDash, packImageFramePayloadForDash and packSimSDKFrame build the same
 * chunk layout with fixed address bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using static SimHub.Logging;
using Log = SimHub.Logging;
using AltaviaVersionInfo = SimHub.BitmapDisplay.Altavia.SimagicVersionInfo;
using AltaviaInstanceInfo = SimHub.BitmapDisplay.Altavia.SimagicInstanceInfo;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public class AltaviaAirLinkLCDInterface
    {
        private static LibUsbWindows LibUsbWindows  = new LibUsbWindows();

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        internal class Native
        {
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

            [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }

        public enum ImageFormat
        {
            PNG = 0x10,
            JPEG = 0x11
        }

        /// <summary>
        /// Zero-filled source for ClearScreen. SendBitmap reads Width*Height*4 bytes from it, so it
        /// must be at least that large for the model in use, for example 1,536,000 bytes for
        /// 800x480.
        /// </summary>
        private byte[] blank = new byte[3072000];
        
        // Maximum image bytes per packet.
        private const int MaxImagePayloadSize = 57344;

        private byte[] m_pScreenImageBuffer = Array.Empty<byte>();

        private Bitmap? bitmap;
        private ImageCodecInfo? jpgEncoder;
        private EncoderParameters? myEncoderParameters;
        private MemoryStream? ms;
        /// <summary>
        /// Backing array for the MemoryStream the JPEG is written into. A MemoryStream over a fixed
        /// array cannot grow, so an encoding longer than 1,920,000 bytes makes Save throw
        /// NotSupportedException.
        /// </summary>
        private byte[] buffer = new byte[1920000];


        /// <summary>
        /// Sends an all-zero image through the normal SendBitmap path without flipping. The fixed
        /// statement pins blank so the pointer stays valid while SendBitmap copies from it.
        /// </summary>
        public unsafe void ClearScreen(IntPtr deviceHandle, AltaviaVersionInfo model, SimSDK.DashInfo dashInfo)
        {
            fixed (byte* ptr = blank)
            {
                SendBitmap(deviceHandle, (IntPtr) ptr, model,false, dashInfo);
            }
        }

        private ImageCodecInfo? GetEncoder(System.Drawing.Imaging.ImageFormat format)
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

        public AltaviaAirLinkLCDInterface()
        {
            // The JPEG encoder and a single quality parameter of 76 are built once here and reused
            // for every frame.
            jpgEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
            System.Drawing.Imaging.Encoder myEncoder;
            myEncoderParameters = new EncoderParameters(1);
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 76L);
            myEncoderParameters.Param[0] = myEncoderParameter;
        }
        /// <summary>
        /// Image counter written into each chunk header. As a ushort it wraps from 65535 to 0, and
        /// it is not advanced when a write throws.
        /// </summary>
        private ushort nFrameIndex = 0;

        public void SendBitmap(IntPtr deviceHandle, IntPtr data, AltaviaVersionInfo model, bool flipDisplay, SimSDK.DashInfo dashInfo)
        {
            if (bitmap == null || bitmap.Width != model.Width || bitmap.Height != model.Height)
            {
                bitmap?.Dispose();
                bitmap = new Bitmap(model.Width, model.Height);
            }

            // new Bitmap(w, h) uses 32bpp ARGB, whose stride is exactly Width*4 with no row
            // padding, so one memcpy of Width*Height*4 bytes fills every row. For 800x480 that is
            // 1,536,000 bytes, and data must point to at least that many readable bytes.
            BitmapData destBmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.WriteOnly, bitmap.PixelFormat);
            Native.memcpy(destBmpData.Scan0, data, (nuint)(model.Width * model.Height * 4));
            bitmap.UnlockBits(destBmpData);

            if (flipDisplay)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }

            // The position is reset rather than the stream being replaced. After Save, ms.Position
            // therefore equals this frame's encoded length, even if an earlier, longer frame left
            // bytes beyond it in buffer.
            ms = ms ?? new MemoryStream(this.buffer);
            ms.Position = 0;

            bitmap.Save(ms, jpgEncoder, myEncoderParameters);

            // Only one address pair is queued, taken from dashInfo. The loop sends the whole image
            // once to each pair in the list.
            var lstDev = new List<(byte MasterAddr, byte SlaveAddr)>();
            lstDev.Add((dashInfo.MasterAddr, dashInfo.SlaveAddr));
            foreach (var dev in lstDev)
            {
                // The header always states 800x480, whatever model holds. The encoded bytes are
                // cut into 57,344-byte slices. For example, 130,000 bytes give three chunks with
                // pack indices 0, 1 and 2, and the last chunk carries 15,312 bytes.
                var lstImageDatas = SimSDK.DashFrame.GetScreenFrame(800, 480, SimSDK.SimImageFormat.JPEG, nFrameIndex, dev.MasterAddr, dev.SlaveAddr, this.buffer, (int) ms.Position);
                foreach (var imageData in lstImageDatas)
                {
                    // A failed write throws at once, so the remaining chunks are not sent and
                    // nFrameIndex keeps its value.
                    if (!global::Simagic.SimDeviceHelper.UsbDevice.WritePipe(deviceHandle, 0x01, imageData))
                        throw new Exception("Altavia LCD USB connection lost : Check USB cable, EMI, USB HUBs");
                }
            }
            nFrameIndex++;
        }

        /// <summary>
        /// Cuts an encoded image into slices of at most MaxImagePayloadSize bytes and wraps each
        /// one with packSimSDKFrame under group 0x02, command 0x03. A length of 0 returns an empty
        /// list. The pack index is a byte, so it repeats after 256 slices.
        /// </summary>
        public static List<byte[]> simGenImageFrameForDash(ushort nWidth, ushort nHeight, ImageFormat stcFormat, ushort nFrameIndex, byte[] dImageData, int dImageDataLength)
        {
            var lstFrame = new List<byte[]>();
            var bytePackIndex = (byte)0;
            int nDataOffset = 0;
            while (nDataOffset < dImageDataLength)
            {
                var payload = packImageFramePayloadForDash(nWidth, nHeight, stcFormat, nFrameIndex, bytePackIndex,
                    nDataOffset, dImageData, dImageDataLength);

                var data = packSimSDKFrame(payload, 0, 0x02, 0x03);

                lstFrame.Add(data);

                nDataOffset = nDataOffset + MaxImagePayloadSize;
                bytePackIndex++;
            }
            return lstFrame;
        }

        /// <summary>
        /// Builds a 64-byte header followed by this slice of the image. The header holds width and
        /// height (big-endian 16-bit), the total length (big-endian 32-bit), the format byte, two
        /// zero bytes, the frame index, the pack index, the slice length and 48 zero bytes. For
        /// example, a 130,000-byte total at offset 114,688 gives a slice length of 15,312, written
        /// as 0x3B 0xD0.
        /// </summary>
        private static byte[] packImageFramePayloadForDash(ushort nWidth, ushort nHeight, ImageFormat stcFormat, ushort ushortFrameIndex, byte bytePackIndex, int nDataOffset, byte[] dImageData, int nImageDataLength)
        {
            var imageDataTotalLen = nImageDataLength;;
            var imageDataLen = nImageDataLength - nDataOffset;
            if (imageDataLen > MaxImagePayloadSize)
                imageDataLen = MaxImagePayloadSize;
            var imageDataPackLen = imageDataLen;

            var lstPayload = new List<byte>
            {
                (byte) (nWidth / 256),
                (byte) (nWidth % 256),
                (byte) (nHeight / 256),
                (byte) (nHeight % 256),
                (byte) (imageDataTotalLen / (256*256*256)),
                (byte) ((imageDataTotalLen / (256*256)) & 0xFF),
                (byte) ((imageDataTotalLen / (256)) & 0xFF),
                (byte) ((imageDataTotalLen) & 0xFF),
                (byte) stcFormat,
            };
            lstPayload.AddRange(Enumerable.Repeat((byte)0, 2));

            lstPayload.Add((byte) (ushortFrameIndex / 256));
            lstPayload.Add((byte) (ushortFrameIndex & 0xFF));
            lstPayload.Add(bytePackIndex);

            lstPayload.Add((byte) ((imageDataPackLen / 256)&0xFF));
            lstPayload.Add((byte) (imageDataPackLen & 0xFF)) ;
            lstPayload.AddRange(Enumerable.Repeat((byte)0, 48));

            lstPayload.AddRange(dImageData.Skip(nDataOffset).Take(imageDataLen));
            return lstPayload.ToArray();
        }

        /// <summary>
        /// Frame layout is 55 AA, a big-endian length (payload plus 12), the frame index, two zero
        /// bytes, address bytes 0x52 and 0x51, group, command, payload, checksum, then AA 55. The
        /// checksum is the sum of every earlier byte, cut to 16 bits, so a sum of 70,000 is stored
        /// as 4,464 (0x11 0x70).
        /// </summary>
        private static byte[] packSimSDKFrame(byte[] pPayload, ushort nFrameIndex, byte ucGroup, byte ucCmd)
        {
            List<byte> packData = new List<byte>()
            {
                0x55 ,0xAA,
            };
            var dataLen = (ushort)(pPayload.Length + 12);
            packData.Add((byte) (dataLen / 256));
            packData.Add((byte) (dataLen & 0xFF));
            packData.Add((byte) (nFrameIndex / 256));
            packData.Add((byte) (nFrameIndex & 0xFF));
            packData.AddRange(Enumerable.Repeat((byte)0, 2));
            // masterAddr | slaveAddr
            packData.Add(0x52 /*MasterAddr*/);
            packData.Add(0x51 /*SlaveAddr*/);
            // group | cmd
            packData.Add(ucGroup);
            packData.Add(ucCmd);
            packData.AddRange(pPayload);
            var checkSumVal = (ushort)packData.Sum(b => b);

            packData.Add((byte) (checkSumVal / 256));
            packData.Add((byte) (checkSumVal & 0xFF));

            packData.Add(0xAA);
            packData.Add(0x55);
            return packData.ToArray();
        }

        /// <summary>
        /// A negative Result becomes an exception that carries the code. Zero and positive values
        /// pass.
        /// </summary>
        public void CheckResult(Result result)
        {
            if (result < 0)
            {
                throw new Exception("Altavia LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        private AltaviaVersionInfo GetScreenModelId()
        {
            return new AltaviaVersionInfo() { Height = 480, Width = 800 };
        }

        public AltaviaInstanceInfo GetInstanceInfos()
        {
            var info = GetScreenModelId();
            return new AltaviaInstanceInfo
            {
                Model = info
            };
        }

        public void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            
        }

        public int GetBufferSize(AltaviaVersionInfo model)
        {
            return model.Width * model.Height * 2;
        }

    }
}
