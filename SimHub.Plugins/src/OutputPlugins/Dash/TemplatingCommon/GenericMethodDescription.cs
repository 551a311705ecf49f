/*
 * Describes one function exposed to expressions: its name, syntax text, description, deprecation
 * flag, and a factory that builds the callable delegate for a given engine.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class GenericMethodDescription
	{
		/// <summary>
		/// Called with the engine that will run the method, so the delegate it returns can capture
		/// that engine.
		/// </summary>
		public Func<NCalcEngineBase, Delegate> CreateMethod { get; internal set; }
		public bool Deprecated { get; internal set; }
		/// <summary>
		/// Comma-separated parameter names; GenericMethodNCalcWrapper splits it by position to name
		/// parameters in conversion errors.
		/// </summary>
		public string Syntax { get; internal set; }
		public string Name { get; internal set; }
		public string Description { get; internal set; }
	}
}
