using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    internal class FastBitmapUtilities
    {
        // Internal helper method to perform the rotation
        public static unsafe void InternalRotateImageFormat16bppRgb565(int rotationAngle, Bitmap originalBitmap, Bitmap rotatedBitmap, Action<IntPtr>  postAction)
        {
            int newWidth = rotatedBitmap.Width;
            int newHeight = rotatedBitmap.Height;
            int originalWidth = originalBitmap.Width;
            int originalHeight = originalBitmap.Height;


            var xMax = newWidth - 1;
            var yMax = newHeight - 1;

            // Lock the original bitmap
            BitmapData bmpDataOriginal = originalBitmap.LockBits(
                new Rectangle(0, 0, originalWidth, originalHeight),
                ImageLockMode.ReadOnly,
                PixelFormat.Format16bppRgb565);

            BitmapData bmpDataRotated = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format16bppRgb565);

            short* originalPtr = (short*)bmpDataOriginal.Scan0.ToPointer();
            short* rotatedPtr = (short*)bmpDataRotated.Scan0.ToPointer();


            // Each case writes one target pixel per source pixel. Source row y, column x is read
            // at index x + y * originalWidth.
            switch (rotationAngle)
            {
                case 90:
                    for (int y = 0; y < originalHeight; ++y)
                    {
                        // For 90 degrees, source row y becomes target column xMax - y, and source
                        // column x becomes target row x.
                        var startRY = xMax - y;
                        for (int x = 0; x < originalWidth; ++x)
                        {

                            // Calculate the index in the original image
                            int idxOriginal = x + (y * originalWidth);

                            // Calculate the index in the rotated image (for 90 degrees rotation)
                            int rotatedX = x;
                            int rotatedY = startRY + (rotatedX * newWidth);

                            // Copy the color value from the original image to the rotated image
                            rotatedPtr[rotatedY] = originalPtr[idxOriginal];
                        }
                    }
                    break;
                case 180:
                    for (int y = 0; y < originalHeight; ++y)
                    {
                        // For 180 degrees, row y maps to row yMax - y and column x maps to column
                        // xMax - x.
                        var idxMaxY = (yMax - y) * newWidth;
                        for (int x = 0; x < originalWidth; ++x)
                        {

                            // Calculate the index in the original image
                            int idxOriginal = x + (y * originalWidth);

                            // Calculate the index in the rotated image (for 180 degrees rotation)
                            int rotatedX = xMax - x;
                            int rotatedY = rotatedX + idxMaxY;

                            // Copy the color value from the original image to the rotated image
                            rotatedPtr[rotatedY] = originalPtr[idxOriginal];
                        }
                    }
                    break;
                case 270:
                    for (int y = 0; y < originalHeight; ++y)
                    {
                        var idxMaxY = y;
                        for (int x = 0; x < originalWidth; ++x)
                        {

                            // Calculate the index in the original image
                            int idxOriginal = x + (y * originalWidth);

                            // Calculate the index in the rotated image (for 270 degrees rotation)
                            int rotatedX = yMax - x;
                            int rotatedY = idxMaxY + (rotatedX * newWidth);

                            // Copy the color value from the original image to the rotated image
                            rotatedPtr[rotatedY] = originalPtr[idxOriginal];
                        }
                    }
                    break;
            }
            // Unlock the bitmaps after the loop
            try
            {
                // postAction gets Scan0 while both bitmaps are still locked. The pointer is only
                // valid inside the callback.
                postAction?.Invoke(bmpDataRotated.Scan0);
            }
            finally
            {
                originalBitmap.UnlockBits(bmpDataOriginal);
                rotatedBitmap.UnlockBits(bmpDataRotated);
            }
        }


        /// <summary>
        /// Rotates a 32-bit bitmap by 90 degrees into a caller-owned RGB565 array. The array needs
        /// at least Width * Height entries; for 800x480 that is 384000 shorts, or 768000 bytes.
        /// </summary>
        internal static unsafe void Rotate90(System.Drawing.Bitmap originalBitmap, short[] rotatedBitmap, bool flip, Action<IntPtr> postAction)
        {
            // The target row length equals the source height, because columns become rows.
            int newWidth = originalBitmap.Height;
            int originalWidth = originalBitmap.Width;
            int originalHeight = originalBitmap.Height;


            var xMax = originalWidth - 1;

            // Lock the original bitmap
            BitmapData bmpDataOriginal = originalBitmap.LockBits(
                new Rectangle(0, 0, originalWidth, originalHeight),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppPArgb);

            int originalIndex = 0, rotatedIndex = 0, yPastVal = 0;

            uint* originalPtr = (uint*)bmpDataOriginal.Scan0.ToPointer();
            // The array stays pinned only inside this block, so postAction must finish its use of
            // the pointer before returning.
            fixed (short* rotatedPtr = rotatedBitmap)
            {
                if (!flip)
                {
                    // Without flip, source column x becomes target row xMax - x and keeps y order.
                    // For 800 wide and 480 high, column 0 lands at index 799 * 480.
                    for (int x = 0; x < originalWidth; ++x)
                    {
                        yPastVal = (xMax - x) * newWidth;
                        for (int y = 0; y < originalHeight; ++y)
                        {
                            var rotatedY = y;
                            // Calculate the index in the original image
                            originalIndex = x + (y * originalWidth);
                            // Calculate the index in the rotated image (for 90 degrees rotation)
                            rotatedIndex = rotatedY + yPastVal;

                            // Copy the color value from the original image to the rotated image
                            var val = originalPtr[originalIndex];
                            // Packs ARGB into RGB565 and drops alpha and the low colour bits. Red
                            // bits 23-19 move to 15-11, green bits 15-10 move to 10-5, and blue
                            // bits 7-3 move to 4-0. For example, 0xFFFFFFFF becomes 0xFFFF.
                            rotatedPtr[rotatedIndex] = (short)((val & 0xF80000) >> 8 | (val & 0xFC00) >> 5 | (val & 0xF8) >> 3);
                        }
                    }
                }
                else
                {
                    for (int x = 0; x < originalWidth; ++x)
                    {
                        // With flip, source column x becomes target row x and the row is written
                        // in reverse y order.
                        yPastVal = x * newWidth;
                        for (int y = 0; y < originalHeight; ++y)
                        {
                            // Calculate the index in the original image
                            originalIndex = x + (y * originalWidth);
                            // Calculate the index in the rotated image (for 90 degrees rotation)
                            rotatedIndex = originalHeight - y - 1 + yPastVal;

                            // Copy the color value from the original image to the rotated image
                            var val = originalPtr[originalIndex];
                            rotatedPtr[rotatedIndex] = (short)((val & 0xF80000) >> 8 | (val & 0xFC00) >> 5 | (val & 0xF8) >> 3);

                        }
                    }
                }

                // Unlock the bitmaps after the loop
                try
                {
                    postAction?.Invoke((IntPtr)rotatedPtr);
                }
                finally
                {
                    originalBitmap.UnlockBits(bmpDataOriginal);
                }
            }
        }
    }
}
