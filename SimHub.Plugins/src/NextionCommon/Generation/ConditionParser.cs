// Written for the Nextion plugin: what the legacy mapping (NextionBindingData) asks of a
// binding expression, and the style evaluators it keeps beside it.
using System.Linq;
using SimHub.Plugins;

namespace NextionCommon.Generation
{
    public static class ConditionParser
    {
        /// <summary>
        /// No binding: empty, blank or the "None" choice of the editor.
        /// </summary>
        public static bool IsNone(string expression)
        {
            return string.IsNullOrWhiteSpace(expression) || expression == "None";
        }

        /// <summary>
        /// A plain property name (e.g. DataCorePlugin.GameData.NewData.Rpms): letters, digits, '.' and
        /// '_' only, not starting with a digit.
        /// </summary>
        public static bool IsMember(string expression)
        {
            return !IsNone(expression) && !char.IsDigit(expression[0]) && expression.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '_');
        }
    }

    /// <summary>
    /// The style of a binding as the HMI generator evaluates it.
    /// </summary>
    public interface IHMIEvaluatorStyleProvider
    {
    }

    /// <summary>
    /// The default style provider, rebuilt rather than read from the mapping file.
    /// </summary>
    public class EvaluatorStyleProvider : IHMIEvaluatorStyleProvider
    {
    }

    /// <summary>
    /// Style given by the binding's own expression.
    /// </summary>
    public class HMIIfStyleEvaluator : IHMIEvaluatorStyleProvider
    {
        public HMIIfStyleEvaluator(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; }
    }
}

namespace NextionCommon.Generation
{
    /// <summary>
    /// The template actions that the legacy mapping's expressions register.
    /// </summary>
    public static class NextionTemplateParser
    {
        /// <summary>
        /// Registers a binding expression that is not a property name as an action of the template
        /// ("NextionTemplateParser.expression"), which the action lists of the mapping leave out.
        /// </summary>
        public static void AddAction(string expression)
        {
            PluginManager.Instance?.AddAction(expression, typeof(SimHub.Plugins.OutputPlugins.Nextion.NextionTemplateParser), (pm, name) => { });
        }
    }
}
