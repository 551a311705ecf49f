/*
 * Defines a formula engine that turns ExpressionValue inputs into values or typed fallbacks, and
 * reads int or string INI settings with defaults. It also carries settable context that callers
 * and the parse methods share: dashboard size and directory, screen-name and repeat-index stacks,
 * caching and logging switches, and a callback that sets component properties.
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

        /// <summary>
        /// Write-only: callers can push the button state but cannot read it back through this
        /// interface.
        /// </summary>
        bool ButtonPressed { set; }

        Action<string, object> SetComponentProperty { get; set; }

        bool UseCache { get; set; }

        List<string> ScreenNamesStack { get; set; }

        List<int> RepeatIndexStack { get; set; }

        /// <summary>
        /// Because contextInfo is a Func and not a string, an implementation can build the context
        /// text only if it needs it.
        /// </summary>
        object ParseValue(ExpressionValue value, Func<string> contextInfo = null);

        double ParseValueOrDefault(ExpressionValue value, double defaultValue, Func<string> contextInfo = null);

        string ParseValueOrDefault(ExpressionValue value, string defaultValue, Func<string> contextInfo = null);

        int GetValueOrDefault(IniParser.Model.SectionData section, string key, int defaultValue);

        string GetValueOrDefault(IniParser.Model.SectionData section, string key, string defaultValue);

        Size DashboardSize { get; set; }

        string DashboardDirectory { get; set; }
    }
}
