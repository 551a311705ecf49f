using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    /// <summary>Drawing on the LEDs of a result (LedResult.Graphics()).</summary>
    public class LedResultGraphics
    {
        /// <summary>
        /// Both values are kept as passed; nothing is checked for null here.
        /// </summary>
        public LedResultGraphics(LedResult result, HSLPreference hslPreference)
        {
            Result = result;
            HSLPreference = hslPreference;
        }

        public LedResult Result { get; }

        public HSLPreference HSLPreference { get; }
    }
}
