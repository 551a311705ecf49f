/*
 * Pairs a status label with a brush. It also keeps a hex string so the colour survives JSON
 * serialization, where the brush is ignored.
 */
using Newtonsoft.Json;
using System.Windows.Media;

namespace Simhub.Plugins.Motion.Settings
{
    public class StateDisplay
    {
        public string Text { get; }
        [JsonIgnore]
        public Brush Color { get; }
        public string HexColor { get; }

        public StateDisplay(string text, Brush color)
        {
            Text = text;
            Color= color;
            HexColor = GetHexColor(color);
        }

        /// <summary>
        /// Alpha is dropped, so Brushes.Green gives #008000. Any brush other than a solid colour
        /// falls back to white.
        /// </summary>
        static string GetHexColor(Brush brush)
        {
            if (brush is SolidColorBrush scb)
            {
                Color c = scb.Color;
                // #RRGGBB format
                return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            return "#FFFFFF";
        }
    }
}
