/*
 * Holds one binding: an expression, its format string and a style evaluator, with unknown JSON
 * fields kept in ExtensionData so they come back on save.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NextionCommon.Generation;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Nextion.Common;
using SimHub.Plugins.Styles;
using TaltaZa;

namespace NextionCommon.Mapping
{
	public class NextionBindingData
	{
		public string OldName;

		public string Expression;

		public string FormatString;

		[JsonConverter(typeof(SkipPropertyInstanceConverter<EvaluatorStyleProvider>))]
		public IHMIEvaluatorStyleProvider StyleEvaluator;

		[JsonExtensionData]
		public IDictionary<string, JToken> ExtensionData;

		public bool IsConstant => Expression == "Constant";

		public bool IsMember => ConditionParser.IsMember(Expression);

		public bool IsNone => ConditionParser.IsNone(Expression);

		public NextionBindingData()
		{
		}

		/// <summary>
		/// Expressions that are not members are registered with NextionTemplateParser.AddAction
		/// before the style evaluator is built from the same expression.
		/// </summary>
		public NextionBindingData(string name)
		{
			Expression = name;
			if (!IsMember)
			{
				NextionTemplateParser.AddAction(Expression);
			}
			StyleEvaluator = new HMIIfStyleEvaluator(Expression);
		}
	}
}
