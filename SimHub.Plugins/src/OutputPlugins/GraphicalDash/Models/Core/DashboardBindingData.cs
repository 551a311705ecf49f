using System;
using System.Windows.Media;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// The binding of one property of a dashboard item, as stored in the dashboard file: its mode and
    /// its formula. Before use it is wired to its item (TargetObject, ValueSetter...) by BindingHelper.
    /// </summary>
    public partial class DashboardBindingData
    {
        public BindingMode Mode { get; set; }

        public ExpressionValue Formula { get; set; }

        /// <summary>
        /// Mode None, or a formula mode with no formula text.
        /// </summary>
        [JsonIgnore]
        public bool IsNone => Mode == BindingMode.None || ((Mode == BindingMode.Formula || Mode == BindingMode.Expression) && (Formula == null || Formula.IsNone));

        [JsonIgnore]
        public object TargetObject { get; set; }

        [JsonIgnore]
        public string TargetPropertyName { get; set; }

        [JsonIgnore]
        public Type TargetType { get; set; }

        [JsonIgnore]
        public bool AllowText { get; set; }

        [JsonIgnore]
        public bool AllowColorGradient { get; set; }

        [JsonIgnore]
        public Action<object> ValueSetter { get; set; }

        [JsonIgnore]
        public Func<object> ValueGetter { get; set; }

        /// <summary>
        /// Computes the formula with the engine and gives the result converted to the target
        /// property's type; null when the binding has nothing to compute or the formula fails.
        /// </summary>
        public object Compute(NCalcEngineBase engine, Func<string> contextInfo = null)
        {
            if (IsNone || Mode == BindingMode.Expose || Formula == null)
                return null;
            var value = engine.ParseValue(Formula, contextInfo);
            return ConvertTo(value, TargetType);
        }

        /// <summary>
        /// Converts a formula result to a property type (numbers, bool, string, colors given as
        /// "#AARRGGBB" or names); null when it can't.
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null)
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            try
            {
                if (target == typeof(string))
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                if (target == typeof(Color))
                    return ColorConverter.ConvertFromString(Convert.ToString(value));
                if (target == typeof(bool) && !(value is string))
                    return Convert.ToDouble(value) != 0;
                if (target.IsEnum)
                    return Enum.Parse(target, Convert.ToString(value), true);
                return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
