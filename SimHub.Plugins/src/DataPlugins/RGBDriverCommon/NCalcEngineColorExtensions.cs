using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon
{
    public static class NCalcEngineColorExtensions
    {
        /// <summary>
        /// Evaluates a formula that returns a list of colours (html names such as "#FFFF0000");
        /// defaultValue when it fails or returns no list.
        /// </summary>
        public static Color[] ParseValueOrDefault(this NCalcEngineBase engine, ExpressionValue value, Color[] defaultValue, Func<string> contextInfo = null)
        {
            try
            {
                return engine.ParseValue(value, contextInfo) is IEnumerable list && !(list is string)
                    ? list.Cast<object>().Select(i => i == null ? Color.Transparent : ColorTranslator.FromHtml(i.ToString())).ToArray()
                    : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
