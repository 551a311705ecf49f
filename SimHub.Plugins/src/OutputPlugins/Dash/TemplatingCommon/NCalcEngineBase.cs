using IniParser.Model;
using Jint;
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    /// <summary>
    /// Formula engine of the dashboards and the other formula users: NCalc formulas read the
    /// PluginManager's properties as [Plugin.Property] parameters; JavaScript formulas are function
    /// bodies run by Jint, with $prop(name) reading the same properties.
    /// </summary>
    public class NCalcEngineBase : IFormulaEngine, IDisposable
    {
        private Engine js;

        public bool AllowLogging { get; set; }

        public bool ButtonPressed { protected get; set; }

        public Action<string, object> SetComponentProperty { get; set; }

        public bool UseCache { get; set; } = true;

        public List<string> ScreenNamesStack { get; set; } = new List<string>();

        public List<int> RepeatIndexStack { get; set; } = new List<int>();

        public Size DashboardSize { get; set; }

        public string DashboardDirectory { get; set; }

        /// <summary>
        /// The settings of the dashboard (or other owner) that the engine runs for; the settings picker lists them.
        /// </summary>
        public SimHub.Plugins.SettingsBuilderModule.SettingsBuilder SettingBuilder { get; set; }

        /// <summary>
        /// The manager whose properties the formulas read: the running one unless set.
        /// </summary>
        public PluginManager PluginManager { get; set; }

        private PluginManager Manager => PluginManager ?? PluginManager.GetInstance();

        /// <summary>
        /// Variables that the template sets while it runs ("context." and the lowercased name);
        /// they are read before the manager's properties.
        /// </summary>
        public Dictionary<string, object> ContextVariables { get; set; }

        /// <summary>
        /// Context variables are looked up by the lowercased name, so their keys must be stored
        /// lowercased; the manager gets the name as written, and a null manager gives null.
        /// </summary>
        private object GetProperty(string name) => ContextVariables != null && ContextVariables.TryGetValue(name.ToLowerInvariant(), out var value) ? value : Manager?.GetPropertyValue(name);

        public object ParseValue(ExpressionValue value, Func<string> contextInfo = null)
        {
            // A null or None value gives null without throwing or touching its error state.
            if (value == null || value.IsNone)
                return null;
            try
            {
                var result = value.UseJavascript ? EvaluateJavascript(value) : EvaluateNCalc(value);
                // A success clears the error state left by an earlier failure.
                value.Invalid = false;
                value.LastError = null;
                value.LastValue = result;
                value.Evaluated = true;
                return result;
            }
            catch (Exception ex)
            {
                // A failure is recorded on the value and rethrown; callers wanting a fallback use
                // ParseValueOrDefault.
                value.Invalid = true;
                value.LastError = ex.Message;
                value.LastFailTime = DateTime.Now;
                if (AllowLogging)
                    Logging.Current.Warn("Formula failed" + (contextInfo != null ? " (" + contextInfo() + ")" : "") + ": " + ex.Message);
                throw;
            }
        }

        private object EvaluateNCalc(ExpressionValue value)
        {
            // With caching off, every call parses again and nothing is stored on the value.
            var expression = UseCache ? value.LoadedExpression : null;
            if (expression == null)
            {
                expression = new Expression(value.Expression, EvaluateOptions.IgnoreCase);
                // A syntax error is thrown before any handler is attached, so a broken expression
                // is never cached.
                if (expression.HasErrors())
                    throw new FormatException(expression.Error);
                // Parameters are resolved at each evaluation, so a cached expression still reads
                // current values.
                expression.EvaluateParameter += (name, args) => args.Result = GetProperty(name);
                expression.EvaluateFunction += EvaluateFunction;
                // This runs only when the expression is parsed, not on cached evaluations.
                NCALCHelper.CheckIfDeterminist(value, expression);
                if (UseCache)
                    value.LoadedExpression = expression;
            }
            return expression.Evaluate();
        }

        /// <summary>
        /// The functions that formulas can call, as the function picker lists them.
        /// </summary>
        public static IEnumerable<WPFUI.FormulaPropertyEntry> AvailableFunctions { get; } = new List<WPFUI.FormulaPropertyEntry>
        {
            new WPFUI.FormulaPropertyEntry("isnull", "isnull(value, alternative)", "Returns value, or alternative when value is null"),
        };

        private void EvaluateFunction(string name, FunctionArgs args)
        {
            // Only isnull with exactly two arguments is handled; any other call gets no result
            // here.
            if (string.Equals(name, "isnull", StringComparison.OrdinalIgnoreCase) && args.Parameters.Length == 2)
            {
                // The alternative is evaluated only when the first value is null.
                args.Result = args.Parameters[0].Evaluate() ?? args.Parameters[1].Evaluate();
            }
        }

        private object EvaluateJavascript(ExpressionValue value)
        {
            // The JavaScript engine is created once and kept, so globals set by one formula stay
            // visible to later ones until Reset or Dispose.
            if (js == null)
            {
                js = new Engine();
                js.SetValue("$prop", new Func<string, object>(GetProperty));
                // Gives the innermost repeat index, or 0 outside any repeat.
                js.SetValue("$repeatIndex", new Func<int>(() => RepeatIndexStack.Count > 0 ? RepeatIndexStack[RepeatIndexStack.Count - 1] : 0));
            }
            // The expression is a function body, so it must use return; "return 1+1" runs as
            // PreExpression, then "(function(){ return 1+1 })()". PreExpression runs at global
            // scope on every evaluation.
            var script = (value.PreExpression ?? string.Empty) + "\n(function(){\n" + value.Expression + "\n})()";
            return js.Evaluate(script).ToObject();
        }

        public double ParseValueOrDefault(ExpressionValue value, double defaultValue, Func<string> contextInfo = null)
        {
            try
            {
                var result = ParseValue(value, contextInfo);
                // Both a null result and a failed formula or conversion give the default;
                // invariant culture means "1.5" converts with a dot.
                return result == null ? defaultValue : Convert.ToDouble(result, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public string ParseValueOrDefault(ExpressionValue value, string defaultValue, Func<string> contextInfo = null)
        {
            try
            {
                var result = ParseValue(value, contextInfo);
                return result == null ? defaultValue : Convert.ToString(result, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public int GetValueOrDefault(SectionData section, string key, int defaultValue)
        {
            // A missing section, a missing key or a non-integer gives the default: "12" gives 12,
            // "12.0" gives the default.
            return int.TryParse(section?.Keys[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public string GetValueOrDefault(SectionData section, string key, string defaultValue)
        {
            // Only a missing section or key gives the default; an empty value is returned as it
            // is.
            return section?.Keys[key] ?? defaultValue;
        }

        public void Reset() { js?.Dispose(); js = null; } // drops the JavaScript state, so the next formula starts fresh

        public virtual void Dispose()
        {
            js?.Dispose();
            js = null;
        }
    }
}
