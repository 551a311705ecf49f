using System.Drawing;

namespace TaltaZa
{
    /// <summary>
    /// Darkens colours while keeping alpha; brightness is a factor where 1.0 or more leaves the
    /// colour unchanged and 0 or less gives black.
    /// </summary>
    public static class ColorBrightness
    {
		private static bool useLuminosityAlgorithm = false;
		public static bool UseLuminosityAlgorithm { get => useLuminosityAlgorithm; set { useLuminosityAlgorithm = value; } }

		public static Color ApplyBrightness(this Color color, double brightness, bool? preferHSL = null)
		{
			// The global switch overrides the caller, so preferHSL false or null cannot force RGB
			// scaling.
			if(UseLuminosityAlgorithm || preferHSL == true)
			{
				return ApplyBrightnessFromLuminosity(color, brightness);
			}

			if (brightness >= 1.0d) return color;
			if (brightness <= 0.0d) return Color.FromArgb(color.A, 0, 0, 0);
			if (color.R == 0 && color.G == 0 && color.B == 0) return color;
			if (color.A == 0) return color;
			// Casting truncates, so 200 at 0.5 gives 100 and 1 at 0.5 gives 0.
			return Color.FromArgb(color.A, (int)(color.R * brightness), (int)(color.G * brightness), (int)(color.B * brightness));
		}

		/// <summary>
		/// The same with the preference as the LED settings hold it: PreferHSL asks for the
		/// luminosity algorithm, the others leave the choice to UseLuminosityAlgorithm.
		/// </summary>
		public static Color ApplyBrightness(this Color color, double brightness, HSLPreference hslPreference)
		{
			return ApplyBrightness(color, brightness, hslPreference == HSLPreference.PreferHSL ? true : hslPreference == HSLPreference.PreferRGB ? false : null);
		}

		public static Color ApplyBrightnessFromLuminosity(Color color, double brightness)
		{
			//"brightness" here is actually 'luminosity'
			if (brightness >= 1.0d) return color;
			if (brightness <= 0.0d) return Color.FromArgb(color.A, 0, 0, 0);
			if (color.R == 0 && color.G == 0 && color.B == 0) return color;
			if (color.A == 0) return color;

			var hsl = (HSLColor)color;
			hsl.Luminosity *= brightness;

			var rgb = (Color)hsl;
			// Rebuilt with the source alpha so the HSL round trip cannot change transparency.
			return Color.FromArgb(color.A, rgb.R, rgb.G, rgb.B);
		}
	}

	/// <summary>
	/// Which brightness algorithm a LED output prefers; Default follows the global setting.
	/// </summary>
	public enum HSLPreference
	{
		Default,
		PreferHSL,
		PreferRGB
	}
}
