/*
 * Builds the fixed 14-byte setup frames that come before a pixel transfer: a 5-byte header, one
 * function byte at offset 5, then eight bytes of parameters. PackPCtl picks the layout from the
 * function byte. Function 1 is a linear offset plus a byte count, and function 2 is a rectangle.
 * It reads the values from a dynamic object by property name. BitConverter writes the multi-byte
 * fields, so they are little-endian on a little-endian host.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SimHub.BitmapDisplay.Syvatia
{
    public static class Packer
    {
        /// <summary>
        ///  打包直写模式
        /// </summary>
        public static byte[] PackDirectMode(byte[] magicHeader, byte func, uint offset, uint dataLength)
        {
            // The header is copied by fixed length, so any other length is rejected here;
            // otherwise the copy would fail or silently drop bytes.
            if (magicHeader.Length != 5) throw new ArgumentException("magic_header must be length 5");
            var buffer = new byte[14];
            var index = 0;

            // 1. MagicHeader (偏移0-4 固定5字节)
            Array.Copy(magicHeader, 0, buffer, 0, 5);
            index = 5;

            // 2. 功能请求 (偏移5)
            buffer[index++] = func;

            // 3. 图像位置 (偏移6-9 little-endian)
            BitConverter.GetBytes(offset).CopyTo(buffer, index);
            index += 4;

            // 4. 数据个数 (偏移10-13)
            BitConverter.GetBytes(dataLength).CopyTo(buffer, index);

            // Bytes 10 to 13 hold the count. For example, a full 854 by 480 frame at 2 bytes per
            // pixel is 819,840 = 0x000C8280, which is written as 80 82 0C 00.
            return buffer;
        }

        public static byte[] PackRectMode(byte[] magicHeader, byte func,
                                  ushort offsetX, ushort offsetY,
                                  ushort rectWidth, ushort rectHeight)
        {
            if (magicHeader.Length != 5) throw new ArgumentException("magic_header must be length 5");
            var buffer = new byte[14];
            var index = 0;

            // 1. MagicHeader (偏移0-4)
            Array.Copy(magicHeader, buffer, 5);
            index = 5;

            // 2. 功能请求 (偏移5)
            buffer[index++] = func;

            // 3. 全部都是小端模式
            BitConverter.GetBytes(offsetX).CopyTo(buffer, index);
            // The fields follow as X at bytes 6-7, Y at 8-9, width at 10-11 and height at 12-13,
            // which fills the same 14 bytes as the direct mode.
            index += 2;
            BitConverter.GetBytes(offsetY).CopyTo(buffer, index);
            index += 2;
            BitConverter.GetBytes(rectWidth).CopyTo(buffer, index);
            index += 2;
            BitConverter.GetBytes(rectHeight).CopyTo(buffer, index);

            return buffer;
        }

        /// <summary>
        ///  打包控制帧
        /// </summary>
        public static byte[] PackPCtl(byte[] magicHeader, byte func, dynamic args)
        {
            // Property names must match exactly: offset and data_length, or offset_x, offset_y,
            // rect_width and rect_height. A missing one fails at runtime in the dynamic binder,
            // not at compile time.
            if (func == 1)
            {
                return PackDirectMode(magicHeader, func,
                    (uint)args.offset,
                    (uint)args.data_length);
            }
            else if (func == 2)
            {
                return PackRectMode(magicHeader, func,
                    (ushort)args.offset_x,
                    (ushort)args.offset_y,
                    (ushort)args.rect_width,
                    (ushort)args.rect_height);
            }
            else
            {
                throw new ArgumentException("Unknown func!");
            }
        }
    }
}
