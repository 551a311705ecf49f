/*
 * Contract for reducing a bitmap to a quantized image, returned as Image.
 */
using System.Drawing;

namespace TaltaZa.PngQuantitizer
{
    public interface IWuQuantizer
    {
        Image QuantizeImage(Bitmap image);
    }
}
