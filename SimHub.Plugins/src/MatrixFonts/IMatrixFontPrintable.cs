/*
 * Surface that matrix fonts draw onto, one pixel at a time by x, y and Color.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;

namespace SimHub.Plugins.MatrixFonts
{
    public interface IMatrixFontPrintable
    {
        void SetPixel(int x, int y, Color value);
    }
}
