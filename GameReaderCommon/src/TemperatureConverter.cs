/*
 * Converts between Kelvin and Celsius with a 273.15 offset; the Celsius-to-Celsius method returns
 * its input.
 */
namespace GameReaderCommon
{
    public static class TemperatureConverter
    {
        public static double KelvinToCelsius(double kelvin, bool clamp = true)
        {
            var c = kelvin-273.15;
            // By default a negative result becomes 0, e.g. 250 K gives -23.15, then 0.
            if (clamp)
            {
                return System.Math.Max(0, c);
            }
            return c;
        }
        public static double CelsiusToKelvin(double celsius)
        {
            return (celsius + 273.15);
        }

        public static double CelsiusToCelcius(double celsius)
        {
            return (celsius);
        }

    }
}
