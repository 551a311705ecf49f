using System.Drawing;

namespace LanleLio.Mapper
{
    /// <summary>
    /// Color filter
    /// </summary>
    public interface IColorFilter
    {
        /// <summary>
        /// Filter a color
        /// </summary>
        /// <param name="color">The color to be filtered</param>
        /// <returns>The filtered color</returns>
        Color Filter(Color color);
    }
}
