using System.Drawing;
using TaltaZa;

namespace LanleLio.Mapper
{
    /// <summary>
    /// Shared by the physical mappers: how brightness is applied, and a safe read of one colour of a
    /// state array.
    /// </summary>
    public abstract class MapperBase
    {
        /// <summary>
        /// Handed to the brightness function: Default keeps the global choice.
        /// </summary>
        public HSLPreference HSLPreference { get; set; }

        /// <summary>
        /// Colour at index idx, or black when the array is null or idx is outside it.
        /// </summary>
        protected Color GetColor(Color[] colors, int idx)
        {
            if (colors == null || idx < 0 || idx >= colors.Length)
            {
                return Color.Black;
            }
            return colors[idx];
        }
    }
}
