/*
 * Rotates bitmaps by quarter turns through raw pointers and passes the result to a callback while
 * the pixel memory is still locked or pinned. InternalRotateImageFormat16bppRgb565 copies 16-bit
 * pixels between two locked bitmaps for 90, 180 or 270 degrees. Rotate90 reads 32-bit
 * premultiplied ARGB pixels, packs each one into RGB565 and writes it into a caller-owned short
 * array, turned a quarter either way. In both methods the pointer given to postAction is valid
 * only inside the callback, because the memory is unlocked or unpinned right after it returns,
 * even if it throws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    class FastBitmapUtilities
    {
        /// <summary>
        /// Copies a source into a 16bpp RGB565 bitmap through short pointers. The source is locked
        /// as RGB565, so the lock converts its colours and each source pixel is one short. The
        /// source and target sizes must fit the chosen angle; any other angle writes nothing.
        /// </summary>
        public static void InternalRotateImageFormat16bppRgb565(int rotationAngle, Bitmap originalBitmap, Bitmap rotatedBitmap, Action<IntPtr> postAction)
        {
            var rotatedBitmapWidth = rotatedBitmap.Width;
            var rotatedBitmapHeight = rotatedBitmap.Height;
            var originalBitmapWidth = originalBitmap.Width;
            var originalBitmapHeight = originalBitmap.Height;

            var rotatedBitmapWidthM1 = rotatedBitmapWidth - 1;
            var rotatedBitmapHeightM1 = rotatedBitmapHeight - 1;

            var originalBitmapData = originalBitmap.LockBits(new Rectangle(0, 0, originalBitmapWidth, originalBitmapHeight), ImageLockMode.ReadOnly, PixelFormat.Format16bppRgb565);
            var rotatedBitmapData = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);

            unsafe
            {
                // Both pointers are typed as short, so sourceIndex and targetIndex count pixels,
                // not bytes.
                var originalPtr = (short*)originalBitmapData.Scan0.ToPointer();
                var rotatedPtr = (short*)rotatedBitmapData.Scan0.ToPointer();
                switch (rotationAngle)
                {
                    // Source (x, y) lands at column rotatedWidth-1-y, row x, so the top-left pixel
                    // goes to the top-right corner and the target must be as wide as the source is
                    // tall; for a 480x272 source into 272x480, (0,0) goes to index 271.
                    case 90:
                        for (var y = 0; y < originalBitmapHeight; y++)
                        {
                            var targetColumn = rotatedBitmapWidthM1 - y;
                            for (var x = 0; x < originalBitmapWidth; x++)
                            {
                                var sourceIndex = x + (y * originalBitmapWidth);
                                var targetRow = x;
                                var targetIndex = targetColumn + (targetRow * rotatedBitmapWidth);
                                rotatedPtr[targetIndex] = originalPtr[sourceIndex];
                            }
                        }
                        break;
                    // Source (x, y) goes to (rotatedWidth-1-x, rotatedHeight-1-y), so both bitmaps
                    // need the same size, and the row offset is worked out once per source row.
                    case 180:
                        for (var y = 0; y < originalBitmapHeight; y++)
                        {
                            var targetRowOffset = (rotatedBitmapHeightM1 - y) * rotatedBitmapWidth;
                            for (var x = 0; x < originalBitmapWidth; x++)
                            {
                                var sourceIndex = x + (y * originalBitmapWidth);
                                var targetColumn = rotatedBitmapWidthM1 - x;
                                var targetIndex = targetColumn + targetRowOffset;
                                rotatedPtr[targetIndex] = originalPtr[sourceIndex];
                            }
                        }
                        break;
                    // Source (x, y) goes to column y, row rotatedHeight-1-x, so the top-left pixel
                    // ends at the bottom-left corner; for a 480x272 source into 272x480, (0,0)
                    // goes to 479 * 272 = 130288.
                    case 270:
                        for (var y = 0; y < originalBitmapHeight; y++)
                        {
                            var targetColumn = y;
                            for (var x = 0; x < originalBitmapWidth; x++)
                            {
                                var sourceIndex = x + (y * originalBitmapWidth);
                                var targetRow = rotatedBitmapHeightM1 - x;
                                var targetIndex = targetColumn + (targetRow * rotatedBitmapWidth);
                                rotatedPtr[targetIndex] = originalPtr[sourceIndex];
                            }
                        }
                        break;
                }

                // An unlisted angle also reaches this point, so postAction still receives the
                // untouched locked target.
                try
                {
                    postAction?.Invoke((rotatedBitmapData.Scan0));
                }
                finally
                {
                    originalBitmap.UnlockBits(originalBitmapData);
                    rotatedBitmap.UnlockBits(rotatedBitmapData);
                }
            }
        }

        /// <summary>
        /// Fills rotatedBitmap, which must hold at least width*height shorts, as width rows of
        /// height pixels each, so every source column becomes one target row.
        /// </summary>
        internal static void Rotate90(Bitmap originalBitmap, short[] rotatedBitmap, bool flip, Action<IntPtr> postAction)
        {
            var height = originalBitmap.Height;

            var originalBitmapWidth = originalBitmap.Width;
            var originalBitmapHeight = originalBitmap.Height;

            // Locking as 32bppPArgb makes GDI+ hand over four bytes per pixel whatever the
            // bitmap's own format, so one uint is one pixel and rows carry no padding.
            var originalBitmapData = originalBitmap.LockBits(new Rectangle(0, 0, originalBitmapWidth, originalBitmapHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);

            var sourceIndex = 0;
            var targetIndex = 0;
            var k = 0;
            unsafe
            {
                var originalPtr = (uint*)originalBitmapData.Scan0.ToPointer();
                // Pinning the array stops the garbage collector from moving it while these
                // pointers, including the one passed to postAction, refer to it.
                fixed (short* rotatedPtr = rotatedBitmap)
                {
                    if (flip)
                    {
                        // Rotate the image 90° clockwise
                        for (var x = 0; x < originalBitmapWidth; x++)
                        {
                            // With flip, target row x holds source column x from bottom to top;
                            // for an 800x480 source, (0,0) goes to index 479 and (0,479) to index
                            // 0.
                            k = x * height;
                            for (var y = 0; y < originalBitmapHeight; y++)
                            {
                                sourceIndex = x + y * originalBitmapWidth;
                                targetIndex = height - y - 1 + k;
                                var pixel = originalPtr[sourceIndex];
                                // Keeps the top 5 red, 6 green and 5 blue bits: red bits 23-19
                                // move to 15-11, green 15-10 to 10-5, blue 7-3 to 4-0, and alpha
                                // is dropped. Opaque red 0xFFFF0000 becomes 0xF800, which the
                                // short cast stores as -2048 with the same bits.
                                rotatedPtr[targetIndex] = (short)(((pixel & 0xF80000u) >> 8) | ((pixel & 0x00FC00u) >> 5) | ((pixel & 0x0000F8u) >> 3));
                            }
                        }
                    }
                    else
                    {
                        // Rotate the image 90° counter-clockwise
                        for (var x = 0; x < originalBitmapWidth; x++)
                        {
                            // Without flip, source column x becomes target row width-1-x, read
                            // from top to bottom; for an 800x480 source, (0,0) goes to 799 * 480 =
                            // 383520.
                            k = (originalBitmapWidth - x - 1) * height;
                            for (var y = 0; y < originalBitmapHeight; y++)
                            {
                                var targetY = y;
                                sourceIndex = x + (y * originalBitmapWidth);
                                targetIndex = targetY + k;
                                var pixel = originalPtr[sourceIndex];
                                rotatedPtr[targetIndex] = (short)(((pixel & 0xF80000u) >> 8) | ((pixel & 0x00FC00u) >> 5) | ((pixel & 0x0000F8u) >> 3));
                            }
                        }
                    }

                    try
                    {
                        // The array is unpinned once the fixed block ends, so this pointer must
                        // not be kept after the callback.
                        postAction?.Invoke((IntPtr)rotatedPtr);
                    }
                    finally
                    {
                        originalBitmap.UnlockBits(originalBitmapData);
                    }
                }
            }
        }
    }
}
