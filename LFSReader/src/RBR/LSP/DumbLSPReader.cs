/*
 * Reads a text file once and answers lookups by key: each lookup takes the first line that starts
 * with the key followed by a space, then parses that line's second field as a double, an int or
 * raw text, returning null when the key is absent or the value will not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RBR.LSP
{
    public class DumbLSPReader
    {
        private List<string> Lines { get; }

        public DumbLSPReader(string fileName)
        {
            // Lines are trimmed and tabs become spaces, so indented or tab-separated entries still
            // match the key prefix and split on spaces.
            Lines = File.ReadAllLines(fileName)
                .Select(i => i.Trim().Replace("\t"," "))
                .ToList();
        }

        public double? GetDoubleValue(string token)
        {
            return GetValue<double?>(token,
                val =>
                {
                    // A sign, a decimal point and exponent notation are accepted; anything else
                    // yields null instead of a number.
                    if (double.TryParse(val, NumberStyles.Float, NumberFormatInfo.InvariantInfo,
                        out double parsedValue))
                        return parsedValue;
                    return null;
                });
        }

        public int? GetIntValue(string token)
        {
            return GetValue<int?>(token,
                val =>
                {
                    // A decimal point is allowed only with zero fractional digits: 3.0 gives 3,
                    // while 3.5 gives null.
                    if (int.TryParse(val, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo,
                        out int parsedValue))
                        return parsedValue;
                    return null;
                });
        }

        public string GetStringValue(string token)
        {
            return GetValue(token,
                val =>
                    {
                        return val;
                    });
        }

        private T GetValue<T>(string token, Func<string, T> parser)
        {
            var prefix = token + " ";
            // The trailing space in the prefix keeps key speed from matching a line such as speedx
            // 1, and only the first matching line is used.
            var valueLine = Lines.FirstOrDefault(i => i.StartsWith(prefix));
            if (!string.IsNullOrWhiteSpace(valueLine))
            {
                // Fields after the second are ignored.
                var lines = valueLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length >= 2)
                    if (!string.IsNullOrWhiteSpace(lines[1]))
                        return parser(lines[1]);
            }

            // A missing key or value yields default, which is null for each of the nullable and
            // string types the callers use.
            return default(T);
        }
    }
}
