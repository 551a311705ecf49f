/*
 * Builds the fixed 14-byte command bodies sent to a Syvatia device: a 5-byte header, a 1-byte
 * function code, then 8 bytes of parameters. PackPCtl picks the layout from the function code (1
 * direct, 2 rect, 5 LED control) and reads the parameters by name from a dynamic object.
 * Multi-byte values are written with BitConverter, so they follow host byte order, which is
 * little-endian on x86.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimHub.BitmapDisplay.Syvatia
{
    /// <summary>
    /// Packer for various Syvatia communication definitions
    /// </summary>
    public static class Packer
    {
        /// <summary>
        /// Pack the parameter into a direct mode command body.
        /// </summary>
        /// <param name="magicHeader"></param>
        /// <param name="func"></param>
        /// <param name="offset"></param>
        /// <param name="dataLength"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static byte[] PackDirectMode(
                byte[] magicHeader,
                byte func,
                UInt32 offset,
                UInt32 dataLength)
        {
            // Each packer copies exactly 5 header bytes, so any other length would shift every
            // later field; reject it up front.
            if (magicHeader.Length != 5) {
                throw new ArgumentException("magic_header must be length 5");
            }

            // Layout: bytes 0-4 header, 5 func, 6-9 offset, 10-13 data length, giving 5 + 1 + 4 +
            // 4 = 14.
            byte[] packed = new byte[14];
            int i = 0;

            Array.Copy(magicHeader, 0, packed, 0, 5);
            i = 5;
            packed[i++] = func;

            // Offset fills bytes 6-9; i is then advanced by the 4 bytes a UInt32 takes.
            BitConverter.GetBytes(offset).CopyTo(packed, i);
            i += 4;

            BitConverter.GetBytes(dataLength).CopyTo(packed, i);

            return packed;
        }

        /// <summary>
        /// Pack the parameter into a rect mode command body.
        /// </summary>
        /// <param name="magicHeader"></param>
        /// <param name="func"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="rectWidth"></param>
        /// <param name="rectHeight"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static byte[] PackRectMode(
            byte[] magicHeader,
            byte func,
            UInt16 offsetX,
            UInt16 offsetY,
            UInt16 rectWidth,
            UInt16 rectHeight)
        {
            // Same 5-byte header rule as the direct mode packer.
            if(magicHeader.Length != 5) {
                throw new ArgumentException("magic_header must be length 5");
            }

            // Layout: bytes 0-5 header and func, then four UInt16 values at 6, 8, 10 and 12, for
            // 14 bytes in all.
            byte[] packed = new byte[14];
            int i = 0;

            Array.Copy(magicHeader, packed, 5);
            i = 5;
            packed[i++] = func;

            BitConverter.GetBytes(offsetX).CopyTo(packed, i);
            i += 2;

            BitConverter.GetBytes(offsetY).CopyTo(packed, i);
            i += 2;

            BitConverter.GetBytes(rectWidth).CopyTo(packed, i);
            i += 2;

            BitConverter.GetBytes(rectHeight).CopyTo(packed, i);

            return packed;
        }

        /// <summary>
        /// Pack the brightness parameter into header.
        /// </summary>
        /// <param name="magicHeader"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public static byte[] PackBrightness(
            byte[] magicHeader,
            UInt32 brightness)
        {
            // The body is 5 header bytes, function code 4, a 4-byte brightness and a 4-byte zero,
            // so 5 + 1 + 4 + 4 = 14 bytes, the same size as the other packers.
            byte[] mh = Encoding.ASCII.GetBytes("es_sc");
            byte[] packed = mh.Concat(new byte[] { 4 })
                .Concat(BitConverter.GetBytes(brightness))
                .Concat(BitConverter.GetBytes((UInt32)0)).ToArray();

            return packed;
        }

        /// <summary>
        /// Pack the syvatia pctl 
        /// </summary>
        /// <param name="magicHeader"></param>
        /// <param name="func"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static byte[] PackPCtl(byte[] magicHeader, byte func, dynamic args)
        {
            // Members of args are bound at runtime, so if a name is missing for the chosen func,
            // the call fails when it runs, not when it compiles.
            if (func == 1) {
                // For example, an int offset of 0 is cast to UInt32 here before the direct mode
                // layout is packed.
                return PackDirectMode(magicHeader,
                    func,
                    (UInt32)args.offset,
                    (UInt32)args.data_length);
            } 
            else if (func == 2) {
                return PackRectMode(magicHeader,
                    func,
                    (ushort)args.offset_x,
                    (ushort)args.offset_y,
                    (ushort)args.rect_width,
                    (ushort)args.rect_height);
            }
            else if(func == 5) {
                return PackLedControlMode(magicHeader, func, 
                    (ushort)args.num,
                    (ushort)args.length);
            } else {
                // Any func other than 1, 2 or 5 has no layout.
                throw new ArgumentException("Unknown func!");
            }
        }

        /// <summary>
        /// Packs the LED control layout: header, func, num at bytes 6-7, length at bytes 8-9, and
        /// bytes 10-13 filled with the constant 0xFFFFFFFF to reach the shared 14-byte size.
        /// </summary>
        public static byte[] PackLedControlMode(
                byte[] magicHeader,
                byte func,
                UInt16 num,
                UInt16 length)
        {
            if (magicHeader.Length != 5) {
                throw new ArgumentException("magic_header must be length 5");
            }

            byte[] packed = new byte[14];
            int i = 0;

            Array.Copy(magicHeader, packed, 5);
            i = 5;
            packed[i++] = func;
            BitConverter.GetBytes(num).CopyTo(packed, i);

            i += 2;
            BitConverter.GetBytes(length).CopyTo(packed, i);

            i += 2;
            // 0xFFFFFFFF is a uint literal, so GetBytes writes exactly 4 bytes of 0xFF into bytes
            // 10-13.
            BitConverter.GetBytes(0xFFFFFFFF).CopyTo(packed, i);

            return packed;
        }
    }
}
