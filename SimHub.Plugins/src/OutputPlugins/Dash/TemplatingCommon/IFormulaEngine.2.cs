/*
 * Contract for an expression engine that evaluates ExpressionValue items to an object, a double or
 * a string, the last two with a caller-given default. It also reads int or string keys from
 * IniParser sections, again with a default. Settable properties carry the evaluation context, such
 * as repeat indexes, screen names, dashboard size and folder, button state, caching and logging.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public interface IFormulaEngine
    {
        bool AllowLogging { get; set; }

        List<int> RepeatIndexStack { get; set; }

        Action<string, object> SetComponentProperty { get; set; }

        bool UseCache { get; set; }

        bool ButtonPressed { set; }

        List<string> ScreenNamesStack { get; set; }

        Size DashboardSize { get; set; }

        string DashboardDirectory { get; set; }

        int GetValueOrDefault(IniParser.Model.SectionData section, string key, int defaultValue);

        string GetValueOrDefault(IniParser.Model.SectionData section, string key, string defaultValue);

        /// <summary>
        /// contextInfo is a delegate, so its text is only built if the engine invokes it.
        /// </summary>
        object ParseValue(ExpressionValue value, Func<string> contextInfo = null);

        double ParseValueOrDefault(ExpressionValue value, double defaultValue, Func<string> contextInfo = null);

        string ParseValueOrDefault(ExpressionValue value, string defaultValue, Func<string> contextInfo = null);
    }
}
