/*
 * Geometry and sampling helpers for captured frames. GetWidth and GetHeight size DXGI desktop
 * rectangles, IsCaptureAreaValid checks that a region fits inside a capture of given size, and the
 * averaging methods walk a locked 32-bit bitmap with row and column steps, reading each pixel's
 * bytes in blue, green, red order.
 */
using System.Numerics;
using System.Windows.Media;
using System.Windows;
using SharpDX.Mathematics.Interop;
using System.Drawing.Imaging;
using ACToolsUtilities;
using System.Drawing;

namespace Simhub.Plugins.SimuLight.Core;

static class RawRectangleExtensions
{
    public static int GetWidth(this RawRectangle rect)
    {
        return rect.Right - rect.Left;
    }
    public static int GetHeight(this RawRectangle rect)
    {
        return rect.Bottom - rect.Top;
    }

    /// <summary>
    /// True only when the rectangle is non-empty and lies fully inside the capture; with a 480-wide
    /// capture, Left 470 and Width 20 give Right 490 and fail.
    /// </summary>
    public static bool IsCaptureAreaValid(this Rectangle rect, int captureWidth, int captureHeight)
    {
        if (rect.Left < 0)
        {
            return false;
        }

        if (rect.Top < 0)
        {
            return false;
        }

        if (rect.Bottom > captureHeight)
        {
            return false;
        }

        if (rect.Right > captureWidth)
        {
            return false;
        }

        if (rect.Width <= 0)
        {
            return false;
        }

        if (rect.Height <= 0)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Integer averages of the sampled channels; when nothing was sampled, such as a region
    /// narrower than stepx, returns black.
    /// </summary>
    public static System.Windows.Media.Color GetAverageColorOfRectangularRegion(this BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx)
    {
        GetAverageOfRectangularRegion(bitmapData, spotRectangle, stepy, stepx, out int r, out int g, out int b, out int count);
        if (count > 0)
        {
            return System.Windows.Media.Color.FromRgb((byte)(r / count), (byte)(g / count), (byte)(b / count));
        }

        return System.Windows.Media.Colors.Black;
    }

    /// <summary>
    /// Samples every stepy-th row and, in each, Width/stepx pixels starting at Left; Width 10 with
    /// stepx 3 samples columns Left, Left+3 and Left+6. Assumes 4 bytes per pixel and ignores the
    /// fourth byte.
    /// </summary>
    public static unsafe void GetAverageOfRectangularRegion(this BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx, out int sumR, out int sumG, out int sumB, out int count)
    {
        sumR = 0;
        sumG = 0;
        sumB = 0;
        count = 0;

        int steps = spotRectangle.Width / stepx;
        int actualStepX = stepx * 4;

        for (int j = spotRectangle.Top; j < spotRectangle.Bottom; j += stepy)
        {
            byte* ptrSrc = (byte*)bitmapData.Scan0 + bitmapData.Stride * j + 4 * spotRectangle.Left;
            for (int i = 0; i < steps; i++)
            {
                sumB += *ptrSrc;
                sumG += *(ptrSrc + 1);
                sumR += *(ptrSrc + 2);

                ptrSrc += actualStepX;
            }

            count += steps;
        }
    }

    /// <summary>
    /// Same sampling pattern, averaging the HSLColor Luminosity of each sampled pixel; returns 0
    /// when nothing was sampled.
    /// </summary>
    public static unsafe double GetAverageLuminosityOfRectangularRegion(this BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx)
    {
        double sum = 0;
        int count = 0;

        int steps = spotRectangle.Width / stepx;
        int actualStepX = stepx * 4;

        for (int j = spotRectangle.Top; j < spotRectangle.Bottom; j += stepy)
        {
            byte* ptrSrc = (byte*)bitmapData.Scan0 + bitmapData.Stride * j + 4 * spotRectangle.Left;
            for (int i = 0; i < steps; i++)
            {
                HSLColor color = new HSLColor(*(ptrSrc + 2), *(ptrSrc + 1), *ptrSrc);
                sum += color.Luminosity;

                ptrSrc += actualStepX;
            }

            count += steps;
        }

        if (count == 0)
        {
            return 0;
        }

        return sum / count;
    }
}
