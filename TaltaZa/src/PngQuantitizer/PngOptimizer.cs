namespace TaltaZa.PngQuantitizer
{
    public static class PngOptimizer
    {
        /// <summary>
        /// The picture as a paletted PNG (see WuQuantizer.OptimizetoPng).
        /// </summary>
        public static byte[] OptimizetoPng(this byte[] picture)
        {
            return WuQuantizer.OptimizetoPng(picture);
        }
    }
}
