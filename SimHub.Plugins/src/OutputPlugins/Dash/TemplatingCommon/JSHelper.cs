/*
 * Runs every extension script in a JS engine. Each script is parsed once and the prepared form is
 * cached on the extension object. Script errors are logged per file, so one broken extension does
 * not stop the rest; other exception types propagate.
 */
using Acornima.Ast;
using Jint;
using Jint.Native;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public static class JSHelper
	{
		public static void LoadJSExtensions(JsEngine jsEngine, System.Collections.Generic.IEnumerable<JSExtension> extensions)
		{
			foreach (var jsScript in extensions)
			{
				try
				{
					if (jsScript.ParsedScript == null)
						jsScript.ParsedScript = jsEngine.PrepareScript(jsScript.Content, jsScript.FileName); 

					jsEngine.Execute(jsScript.ParsedScript.Value);
				}
				catch (Jint.Runtime.JavaScriptException jsex)
				{
					Logging.Current.Error($"An error occured while loading {jsScript.FileName} {jsex.GetJavaScriptErrorString()}");
				}
			}
		}
	}
}
