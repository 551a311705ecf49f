/*
 * Tracks a JavaScript function that was defined in a JS engine for one expression. It can invoke
 * the loaded entry point with the plugin manager, and it can reset the source expression under the
 * engine lock. When the object is finalized, it deletes the global with its name from the engine,
 * unless the engine is already disposed.
 */
using Jint;
using Jint.Native;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	internal class JsMethod
	{
		public string MethodName { get; internal set; }
		public JsEngine SourceEngine { get; internal set; }
		public string ExecutedJavascript { get; internal set; }
		public PreparedScript PreparedScript { get; internal set; }
		public string ExtraJsContextId { get; internal set; }
		public object InstanceRoot { get; internal set; }
		public ExpressionValue SourceExpression { get; internal set; }
		public WeakReference<PluginManager> PLuginManagerOwner { get; internal set; }
		internal JsValue LoadedJsEntryPoint { get; set; }

		public object GetValue(PluginManager pluginManager)
		{
			return LoadedJsEntryPoint.InvokeToObject(pluginManager);
		}

		internal void OnRefresh(object sender, EventArgs e)
		{
			var engine = SourceEngine;
			if (engine != null)
			{
				// Locking on the engine serialises the reset with other code that locks the same
				// engine.
				lock (engine)
				{
					SourceExpression.Reset();
				}
			}
		}

		~JsMethod()
		{
			// Runs on the finalizer thread; any failure of the delete is swallowed so finalization
			// cannot throw.
			if (SourceEngine?.IsDisposed == false)
			{
				try
				{
					SourceEngine?.Execute("delete " + MethodName);
				}
				catch { }
			}
		}
	}
}
