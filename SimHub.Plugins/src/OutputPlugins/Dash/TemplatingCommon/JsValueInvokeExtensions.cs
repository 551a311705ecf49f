using Jint;
using Jint.Native;
using Jint.Native.Object;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	internal static class JsValueInvokeExtensions
	{
		/// <summary>
		/// Calls the JavaScript function on its own engine with the .NET arguments, and gives the result as a .NET object.
		/// </summary>
		public static object InvokeToObject(this JsValue function, params object[] arguments)
		{
			return ((ObjectInstance)function).Engine.Invoke(function, arguments).ToObject();
		}
	}
}
