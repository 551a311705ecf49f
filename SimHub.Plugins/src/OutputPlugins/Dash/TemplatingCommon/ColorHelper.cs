/*
 * Maps a number onto a color gradient with two or three stops, and formats drawing colors as HTML
 * hex strings. The string overload of GetColor parses its stop colors with ColorFromString and
 * passes them to the Color overload. That overload picks the segment holding the value and blends
 * the segment's two end colors with GetRelativeColor.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System;
using System.Windows.Media;
using TaltaZa.Extensions;

internal static class ColorHelper
{
    public static Color? ColorFromString(string value)
    {
        // Null or blank input yields null instead of throwing, which lets the middle stop be left
        // unset.
        if (string.IsNullOrWhiteSpace(value))
        {
            return default;
        }

        return (Color) ColorConverter.ConvertFromString(value);
    }

    public static Color GetColor(double currentValue
        , double StartColorValue
        , double? MiddleColorValue
        , double EndColorValue
        , string StartColor
        , string MiddleColor
        , string EndColor)
    {
        // The start and end strings must parse, because their Value is read directly and a blank
        // one throws. A blank middle string only drops the middle stop.
        return GetColor(
            currentValue,
            StartColorValue,
            MiddleColorValue,
            EndColorValue,
            ColorFromString(StartColor)!.Value,
            ColorFromString(MiddleColor),
            ColorFromString(EndColor)!.Value);
    }

    public static Color GetColor(double currentValue
        , double StartColorValue
        , double? MiddleColorValue
        , double EndColorValue
        , Color StartColor
        , Color? MiddleColor
        , Color EndColor)
    {
        // A value at or beyond either end takes that end's color. The middle stop counts only when
        // both its value and its color are set.
        if (currentValue <= StartColorValue)
        {
            return StartColor;
        }
        else if (currentValue >= EndColorValue)
        {
            return EndColor;
        }
        else if (MiddleColorValue != null && MiddleColor != null)
        {
            // Example: with stops 0, 50 and 100 and a value of 75, the middle and end colors are
            // blended, using the offset computed between 50 and 100.
            if (currentValue <= MiddleColorValue)
            {
                return GetRelativeColor(StartColor, MiddleColor.Value, MathExtensions.Offset(StartColorValue, MiddleColorValue.Value, currentValue, true));
            }
            else
            {
                return GetRelativeColor(MiddleColor.Value, EndColor, MathExtensions.Offset(MiddleColorValue.Value, EndColorValue, currentValue, true));
            }
        }
        else
        {
            return GetRelativeColor(StartColor, EndColor, MathExtensions.Offset(StartColorValue, EndColorValue, currentValue, true));
        }
    }

    public static Color GetRelativeColor(Color start, Color End, double offset)
    {
        var computed = new Color();
        // Rounding limits the blend to steps of 0.001. Each channel, alpha included, is then
        // interpolated linearly in scRGB: a start ScR of 0.2, an End ScR of 0.6 and an offset of
        // 0.5 give 0.4.
        offset = Math.Round(offset, 3);

        computed.ScA = (float)((offset * (End.ScA - start.ScA) / 1) + start.ScA);
        computed.ScR = (float)((offset * (End.ScR - start.ScR) / 1) + start.ScR);
        computed.ScG = (float)((offset * (End.ScG - start.ScG) / 1) + start.ScG);
        computed.ScB = (float)((offset * (End.ScB - start.ScB) / 1) + start.ScB);
        return computed;
    }

    public static string ToHtmlName(this System.Drawing.Color c)
    {
        // Named colors keep their name; all others fall back to the hex form.
        if (c.IsNamedColor) return c.Name;
        return ToHtml(c);
    }

    public static string ToHtml(this System.Drawing.Color c)
    {
        string rgb = c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        // Opaque colors give #RRGGBB, and any other alpha is put in front, so pure red with A 128
        // gives #80FF0000.
        if (c.A != 255)
        {
            rgb = c.A.ToString("X2") + rgb;
        }
        return "#" + rgb;
    }
}
