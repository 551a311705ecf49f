// Written for the Nextion plugin: the number text its roles send; no TaltaZa file declared it.
using System.Globalization;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// The value with a fixed number of decimals ("12.30" for 12.3 and 2); trimZeros drops the
        /// trailing zeros and a trailing separator ("12.3").
        /// </summary>
        public static string ToPrecisionString(this double value, int precision, bool trimZeros)
        {
            var text = value.ToString("F" + precision, CultureInfo.InvariantCulture);
            return trimZeros && text.Contains(".") ? text.TrimEnd('0').TrimEnd('.') : text;
        }
    }
}
