/*
 * Pairs a Jint prepared script with an ExecutedJavascript string.
 */
using Acornima.Ast;
using Jint;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class PreparedScript
	{
		public Prepared<Script> Prepared;
		public string ExecutedJavascript { get; internal set; }

		~PreparedScript()
		{
		}
	}
}
